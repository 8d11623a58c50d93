/*
 * Boots the app: Awake turns off the LoadingScript and the client component it names, and keeps
 * this object across scene loads. Start reads app.ini from streaming assets into the static
 * G_Hash_Data table, initialises ActionRecordMgr and waits a frame. It then enables the loader
 * once the loading UI's open callback runs, or enables the client script directly. Update pumps
 * E_UPDATE_HANDLER and HttpMgr every frame and logs exceptions, so one failing frame does not stop
 * later ones.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;


public sealed class GameRoot : MonoBehaviour {

	void Awake()
	{
		loadScript = GetComponent<LoadingScript>();
		if (loadScript != null) {
			loadScript.enabled = false;
			if(!string.IsNullOrEmpty(loadScript.m_mainName)){
				// Looks the component up by type name; the as cast leaves clientScript null if
				// nothing matches or it is not a MonoBehaviour.
				clientScript =GetComponent(loadScript.m_mainName) as MonoBehaviour;
				if(clientScript != null) clientScript.enabled = false;
			}
		}
		DontDestroyOnLoad(gameObject);
	}

	LoadingScript loadScript = null;
	MonoBehaviour clientScript = null;

	public static Hashtable G_Hash_Data;
	public const string C_FILE_NAME = "app.ini";
	public bool mustNeedEnableLoadScript = false;
	public static event Action E_UPDATE_HANDLER;	

	IEnumerator Start()
	{
		string path = StreamAssetPath()+"/app.ini";
		WWW www = new WWW(path);
		yield return www;

		// On a read error G_Hash_Data is not rebuilt, and startup still continues.
		if(www.isDone && www.error==null)
			Convert(www.text);
		else
			Debug.LogError(www.error);

		ActionRecordMgr.Init();

		yield return 1;

		if ( (Config.Instance.UseUpdateAsset || mustNeedEnableLoadScript) && loadScript != null)
		{
			// The handler is hooked before Open so the loading UI updates each frame until its
			// callback unhooks it and hands over to the loader.
			E_UPDATE_HANDLER += UILoading.Instance.Update;
			UILoading.Instance.Open(() => { 
				E_UPDATE_HANDLER -= UILoading.Instance.Update;
				loadScript.enabled =true; 
			});
		}
		else if(clientScript != null) 
			clientScript.enabled =true;  
		
	}

	void Update()
	{
		try {
			// An event with no subscribers is null, so invoking it unchecked would throw.
			if(E_UPDATE_HANDLER != null)
				E_UPDATE_HANDLER();

			HttpMgr.ForUpdate();
		} catch(Exception ex) {
			Debug.LogException(ex);
		}
	}
	
	void Convert(string data)
	{
		try {
			if(data != null && data.Length >0){
				string text = data.Trim();
				// The pattern has no single-line option, so a comment spanning several lines stays
				// in the text. It is lazy, so a setting between two comments on a line stays.
				text = Regex.Replace(text, @"/\*(.*?)\*/", "");
				Debug.Log(text);
				// Split on both line endings, whichever platform wrote the file.
				string[] lines=text.Split(new string[]{"\r\n", "\n"},StringSplitOptions.RemoveEmptyEntries);
				G_Hash_Data=new Hashtable();
				foreach (string line in lines) {
					if(! string.IsNullOrEmpty(line)){
						// A line with a second '=' splits into three parts and is dropped; for
						// example, url=a=b is lost.
						string[] part=line.Split('=');
						if(part.Length==2){
							// All spaces are removed from the key, so "server name = x" is stored
							// under servername; a repeated key keeps its last value.
							string key=part[0].Replace(" ","");
							string value= part[1].Trim();
							G_Hash_Data[key]=value;
						}
					}
				}
			}
		} catch (Exception ex) {
			Debug.LogException(ex);
		}
		
	}

	public static string StreamAssetPath()
	{
		string path = Application.streamingAssetsPath;
		switch (Application.platform) {
		case RuntimePlatform.Android:
			break;
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.WindowsPlayer:
			path = "file://" + path;
			break;
		case RuntimePlatform.IPhonePlayer:
			path = "file://" + path;
			path = Uri.EscapeUriString(path);
			break;
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.OSXPlayer:
			path = "file://" + path;
			path = Uri.EscapeUriString(path);
			break;
		case RuntimePlatform.PS3:
			break;
		case RuntimePlatform.XBOX360:
		default:
			break;
		}
		return path;
	}

	public static string MD5(string data)
	{
		MD5CryptoServiceProvider md5Tool = new MD5CryptoServiceProvider ();
		byte[] hash=md5Tool.ComputeHash(Encoding.UTF8.GetBytes(data));
		// BitConverter yields uppercase pairs such as "9E-10"; removing hyphens and lowercasing
		// gives 32 lowercase hex characters.
		string str = BitConverter.ToString(hash);
		str=str.Replace("-","");
		return str.ToLower();
	}
}
