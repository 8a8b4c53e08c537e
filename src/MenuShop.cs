using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A shopkeeper's wares: the items, then the equipment, one line each. Opened by the shopkeeper
/// once the greeting has been read; Escape closes it.
/// </summary>
public class MenuShop : MonoBehaviour
{
    const float LineHeight = 22f;

    /// <summary>True from the moment a shopkeeper asks for the shop until it is closed.</summary>
    public static bool Open;

    static MenuShop instance;

    ShopKeeper keeper;
    GameObject panel;

    /// <summary>
    /// Queues the shop of this keeper; it shows once no dialog is open, so the greeting is read
    /// first.
    /// </summary>
    public static void OpenAfterDialog(ShopKeeper keeper)
    {
        if (instance != null) Destroy(instance.gameObject);
        instance = new GameObject("MenuShop").AddComponent<MenuShop>();
        instance.keeper = keeper;
        Open = true;
    }

    void Update()
    {
        // The keeper going away (a map change) takes the shop with it.
        if (keeper == null) { Close(); return; }
        Globals.canMove = false;

        if (panel == null)
        {
            // The key that closed the greeting must not also close the shop.
            if (Dialog.Open || Dialog.JustClosed) return;
            Build();
            return;
        }

        if (Keys.Cancel)
        {
            // Eaten, so the same press does not also open the menu.
            Escape.Eat();
            Sfx.Play(gameObject, "cancel", 1f);
            Close();
        }
    }

    void Build()
    {
        int items = keeper.items == null ? 0 : keeper.items.Length;
        int gear = keeper.equipment == null ? 0 : keeper.equipment.Length;
        float height = 70f + (items + gear + 2) * LineHeight;

        var root = RebornUI.Screen(gameObject, "Shop").transform;
        panel = RebornUI.Panel(root, "Panel", new Vector2(0.5f, 0.5f), new Vector2(300f, height), Vector2.zero, new Color(0f, 0f, 0f, 0.85f)).gameObject;

        float y = height * 0.5f - 22f;
        RebornUI.Label(panel.transform, "BOUTIQUE", new Vector2(0.5f, 0.5f), new Vector2(280f, 26f), new Vector2(0f, y), 20, TextAnchor.MiddleCenter);
        y -= 34f;

        y = Section(panel.transform, "Objets", "Objet n°", keeper.items, y);
        y = Section(panel.transform, "Equipement", "Equipement n°", keeper.equipment, y);

        RebornUI.Label(panel.transform, "[Echap] Fermer", new Vector2(0.5f, 0.5f), new Vector2(280f, 20f), new Vector2(0f, -height * 0.5f + 14f), 14, TextAnchor.MiddleRight)
            .color = new Color(1f, 1f, 1f, 0.6f);
    }

    // A heading and one line per id; returns where the next line goes.
    static float Section(Transform parent, string heading, string prefix, int[] ids, float y)
    {
        if (ids == null || ids.Length == 0) return y;
        RebornUI.Label(parent, heading, new Vector2(0.5f, 0.5f), new Vector2(280f, 20f), new Vector2(0f, y), 16, TextAnchor.MiddleLeft)
            .color = new Color(1f, 0.85f, 0.4f);
        y -= LineHeight;
        foreach (int id in ids)
        {
            RebornUI.Label(parent, "  " + prefix + id, new Vector2(0.5f, 0.5f), new Vector2(280f, 20f), new Vector2(0f, y), 16, TextAnchor.MiddleLeft);
            y -= LineHeight;
        }
        return y;
    }

    void Close()
    {
        Open = false;
        Globals.canMove = true;
        if (instance == this) instance = null;
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // Destroyed by a scene load while open: the flag must not stay up.
        if (instance == this) { instance = null; Open = false; Globals.canMove = true; }
    }
}
