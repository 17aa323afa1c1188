using System;
using System.Text;
using UnityEngine;

// Small helpers the game's scripts share.
public static class utiles
{
    // the first object with that name below parent (depth first, inactive ones too; parent itself when includeSelf)
    public static GameObject findChildByName(GameObject parent, string name, bool includeSelf)
    {
        Transform t = Find(parent.transform, name, includeSelf);
        return t == null ? null : t.gameObject;
    }

    public static T findChildByName<T>(GameObject parent, string name, bool includeSelf) where T : Component
    {
        return findChildByName<T>(parent.transform, name, includeSelf);
    }

    public static T findChildByName<T>(Transform parent, string name, bool includeSelf) where T : Component
    {
        Transform t = Find(parent, name, includeSelf);
        return t == null ? null : t.GetComponent<T>();
    }

    static Transform Find(Transform t, string name, bool includeSelf)
    {
        if (includeSelf && t.gameObject.name == name) return t;
        foreach (Transform child in t)
        {
            Transform found = Find(child, name, true);
            if (found != null) return found;
        }
        return null;
    }

    // shows or hides every object with that name below parent
    public static void enableChildrenByName(Transform parent, bool enable, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.gameObject.name == name) child.gameObject.SetActive(enable);
            enableChildrenByName(child, enable, name);
        }
    }

    // forms of the letters U+0621..U+063A, U+0641..U+064A in the U+FE80 block, in order:
    // 1 isolated only, 2 isolated/final (joins the letter before), 4 isolated/final/initial/medial
    const string forms = "12222424244444222244444444" + "4444444224";

    static int Letter(char c)
    {
        if (c >= '\u0621' && c <= '\u063A') return c - 0x621;
        if (c >= '\u0641' && c <= '\u064A') return c - 0x641 + 26;
        return -1;
    }

    // 4 when c joins the letter after it (tatweel too), else its forms (0 when not a letter)
    static int Joins(char c)
    {
        if (c == '\u0640') return 4;
        int k = Letter(c);
        return k < 0 ? 0 : forms[k] - '0';
    }

    static bool IsArabic(char c)
    {
        return (c >= '\u0600' && c <= '\u06FF') || (c >= '\uFE70' && c <= '\uFEFF');
    }

    // Arabic text ready for left-to-right display: letters in their joined forms, Arabic runs reversed
    public static string ToArabic(string text)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            int k = Letter(c);
            if (k < 0) { sb.Append(c); continue; }
            bool joinBefore = i > 0 && Joins(text[i - 1]) == 4 && forms[k] != '1';
            char next = i + 1 < text.Length ? text[i + 1] : ' ';
            int alef = c == '\u0644' ? "\u0622\u0623\u0625\u0627".IndexOf(next) : -1;
            if (alef >= 0) // lam-alef ligature
            {
                sb.Append((char)(0xFEF5 + 2 * alef + (joinBefore ? 1 : 0)));
                i++;
                continue;
            }
            bool joinAfter = forms[k] == '4' && Joins(next) > 1;
            int form = 0xFE80;
            for (int j = 0; j < k; j++) form += forms[j] - '0';
            sb.Append((char)(form + (joinBefore ? (joinAfter ? 3 : 1) : (joinAfter ? 2 : 0))));
        }

        // reverse each Arabic run (spaces between Arabic words belong to it)
        char[] s = sb.ToString().ToCharArray();
        for (int i = 0; i < s.Length; i++)
        {
            if (!IsArabic(s[i])) continue;
            int end = i;
            for (int j = i + 1; j < s.Length && (IsArabic(s[j]) || s[j] == ' '); j++)
                if (IsArabic(s[j])) end = j;
            Array.Reverse(s, i, end - i + 1);
            i = end;
        }
        return new string(s);
    }
}
