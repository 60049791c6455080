/*
 * Holds inspector data for a level: grass and light objects, the level name in nine languages and
 * three target star times.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelProperties : MonoBehaviour
{
    public GameObject Grass;
    public GameObject Light;

    public string LevelName;
    public string LevelNameBra;
    public string LevelNameIta;
    public string LevelNameSpa;
    public string LevelNameRus;
    public string LevelNameGer;
    public string LevelNameFrn;
    public string LevelNameSwe;
    public string LevelNameChn;

    /// <summary>
    /// Returns a new dictionary on each call, keyed by three-letter language codes; any name left
    /// unset is stored as null.
    /// </summary>
    public Dictionary<string, string> GetLocalisedLevelNames()
    {
        var dic = new Dictionary<string, string>();

        dic.Add("Eng", LevelName);
        dic.Add("Bra", LevelNameBra);
        dic.Add("Ita", LevelNameIta);
        dic.Add("Spa", LevelNameSpa);
        dic.Add("Rus", LevelNameRus);
        dic.Add("Ger", LevelNameGer);
        dic.Add("Frn", LevelNameFrn);
        dic.Add("Swe", LevelNameSwe);
        dic.Add("Chn", LevelNameChn);

        return dic;
    }

    /// <summary>
    /// Holds three entries, which default to zero until set in the inspector.
    /// </summary>
    public int[] TargetStarTimes = new int[3];
}
