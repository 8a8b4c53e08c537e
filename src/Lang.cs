/// Picks the line that matches the chosen language.
///
/// QC is French with a local flavour, so a missing QC line falls back to the
/// French one; a missing French line to the English one, and the other way round.
public static class Lang
{
    public static string Pick(string en, string fr, string qc)
    {
        string e = en ?? "";
        string f = fr ?? "";
        string q = qc ?? "";

        // The order of the fallbacks: QC to FR to EN, and EN to FR.
        if (Globals.language == Language.QC && q != "") return q;
        if (Globals.language == Language.EN) return e != "" ? e : f;
        return f != "" ? f : e;
    }
}
