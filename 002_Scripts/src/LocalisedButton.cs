using UnityEngine;

// marks an object whose texture is swapped for the current locale's (<Locale>_<name>)
public class LocalisedButton : MonoBehaviour
{
}
