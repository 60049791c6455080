using UnityEngine;

namespace RenmeRia
{
    public enum DeviceType
    {
        iPad,
        iPhoneClassic,
        iPhone4inch
    }

	public enum UserType
	{
		paying,
		nonPaying
	}
	
    public delegate void OnNewsUpdatedHandler();
    public enum GameEvent
    {
		// keep this order in synch with the android SDK
		
        levelCompleted,
        levelFailed,
        primaryQuestsCompleted,
        secondaryQuestsCompleted,
        levelUp
    }
}
