/// <summary>
/// Lists three language values, numbered 0, 1 and 2 in declared order.
/// </summary>
public enum Language
{
    EN, FR, QC
}
