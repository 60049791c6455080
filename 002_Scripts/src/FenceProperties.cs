/*
 * Unity component exposing an editable list of integers named UncuttableLines.
 */
using System.Collections.Generic;
using UnityEngine;

public class FenceProperties : MonoBehaviour {
    public List<int> UncuttableLines = new List<int>();
}
