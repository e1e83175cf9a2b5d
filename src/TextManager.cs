/*
 * Loads Content/BloodFacts and returns its levelId-th non-empty line, counting from 1.
 */
using UnityEngine;

public static class TextManager
{
    public static string GetBloodFact(int levelId)
    {
        var file = Resources.Load("Content/BloodFacts") as TextAsset;
        var text = file.text;
        var fact = text.Split(new string[]{"\n"}, System.StringSplitOptions.RemoveEmptyEntries)[levelId - 1];

        return fact;
    }
}
