/*
 * On Android, finds the main and patch expansion files through GooglePlayDownloader and starts a
 * fetch when either is missing. LoadLevel then checks every 0.2 seconds until the main file path
 * appears. It opens that file as an asset bundle once per attempt, guarded by downloadStarted,
 * loads all its assets and switches to NextScene. If opening it fails, or the loader scene is still
 * current afterwards, RetrieveObb(true) clears the guard and fetches again. Off Android, NextScene
 * loads at once.
 */
using UnityEngine;
using System.Collections;

public class AndroidObbLoader : MonoBehaviour {

	private string expPath;
	
	private string logtxt;

	/// <summary>
	/// Makes the path logging, and the LoadLevel started alongside it, happen only on the first
	/// call.
	/// </summary>
	private bool alreadyLogged;

	/// <summary>
	/// Set once LoadLevel starts opening the bundle, so any other running LoadLevel skips the load.
	/// Only a forced retrieve clears it.
	/// </summary>
	private bool downloadStarted;

	public int NextScene = 1;
		
	private string progress = " ";


	// Use this for initialization
	void Start () {
	
			
		// Registers the current activity with ImmersiveMode once, before any loading starts.
		if(!ImmersiveMode.ContainsCurrentActivity())
		{
			Debug.Log("adding current activity");
			ImmersiveMode.AddCurrentActivity();	
		}	
	
		RetrieveObb(false);
	}
	
	
	
	
	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus)
		{
			Debug.Log("pause Status TRUE");				
		}
		else
		{
			Debug.Log("pause Status FALSE");

		}
		
	}
	
	private void RetrieveObb(bool forceDownload){
		
		StopAllCoroutines();
		// If we're not on Android, just load the next scene
		if (!GooglePlayDownloader.RunningOnAndroid()){
			 Debug.Log("load next scene");	
            Application.LoadLevel(NextScene);
			return;
		}
		
		// Clearing the guard lets the LoadLevel started below open the bundle again.
		if(forceDownload){
			downloadStarted = false;
		}
		
		expPath = GooglePlayDownloader.GetExpansionFilePath();
		if (expPath == null){
			Debug.Log("External storage is not available! ");
		}
		else {
			string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			string patchPath = GooglePlayDownloader.GetPatchOBBPath(expPath);
			if(!alreadyLogged){
				alreadyLogged = true;
				Debug.Log("expPath = " + expPath);
				Debug.Log("Main = " + mainPath);
				if(mainPath != null){
					Debug.Log("Main Sub = " + mainPath.Substring(expPath.Length));
					StartCoroutine(LoadLevel());
				}	
			}
			
			// A missing patch file also starts a fetch even when the main file exists. Two
			// LoadLevel coroutines may then run, and downloadStarted lets only one of them load.
			if (mainPath == null || patchPath == null || forceDownload) {
				
				Debug.Log("fetch obb");
				
				// try to load the level -- otherwise initiate the download		
				GooglePlayDownloader.FetchOBB();
				StartCoroutine(LoadLevel());
			}
		}
		
	}

	

	
	protected IEnumerator LoadLevel()
	{
		Debug.Log("load level");
    	string mainPath;
    	do
    	{
	        // Repeats until GooglePlayDownloader reports the main file, which a fetch in progress
	        // may not have written yet.
	        yield return new WaitForSeconds(.2f);
    	   	mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
	        Debug.Log("waiting mainPath " + mainPath);
    	}
    	while(mainPath == null);
	    	
	    if(!downloadStarted){
	    	downloadStarted = true;
    	
	    	string uri = "file://" + mainPath;
	    	Debug.Log("downloading " + uri);
	        WWW www = WWW.LoadFromCacheOrDownload (uri, 0);
	        
	        yield return www;
	        
	        while (!www.isDone)
	        {	        	
	       		progress = Time.time + " time progress";
	       		yield return null;
	        }
	        
	        AssetBundle bundle = www.assetBundle;	       
	        
	        if (www.error != null)
	        {
	        	
	   			Debug.Log("wwww error: " + www.error);
	   			www.Dispose();
	   			RetrieveObb(true);
   				
	        }
	        else
	        {        
	        	www.Dispose();
	        	yield return new WaitForEndOfFrame();
	      		// Saves the loader scene's index so it can be compared after the scene change.
	      		int obbScene = Application.loadedLevel;
		        if (bundle == null)
		        {
		            Debug.Log(" asset bundle is null ");
		            
		            Debug.Log("load next scene");				
					Application.LoadLevel(NextScene);
					
		        }
		        else 
		        {

		            Debug.Log("load asset bundle");
		            bundle.LoadAll();
		            Debug.Log(Time.time + " loaded asset bundle");
		            yield return new WaitForEndOfFrame();
					Debug.Log("load next scene");
		            Application.LoadLevel(NextScene);
	
		            
		        }

		        yield return new WaitForSeconds(1);
		        // Checks once a second until the level load finishes.
		        while(Application.isLoadingLevel)
		        {
		        	yield return new WaitForSeconds(1);
		        }
		        
		        Debug.Log("Still in loader");
		        
		        // if by some wacky chance we are still in the loader scene -- try to reload the obb for next time
		        if(Application.loadedLevel == obbScene){
		        	Debug.Log(string.Format("could not load level... current level idx: {0} prev level idx: {1} -- re-downloading obb!", Application.loadedLevel, obbScene));
		    		// if we're still trying to load the level, we've got trouble, redownload the obb
		    		RetrieveObb(true);
		        }
				
		    }
	    }
	    
	        
    }
}
