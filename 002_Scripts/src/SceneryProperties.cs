/*
 * Holds the appear, disappear and idle animation names that LevelEngine plays on tutorial scenery.
 */
using UnityEngine;

public class SceneryProperties : MonoBehaviour
{

  public string AppearAnimName;

  public string DisappearAnimName;

  public string IdleAnimName;

}
