/*
 * Shared enums and delegate signatures for HTTP request state and method, task and asset-update
 * kinds, UI panel state and numbered record steps.
 */
using UnityEngine;

public enum eHttpState : int
{
	None = 0,
	Start = 1,
	Process = 2,
	Complete = 3,
	Cancel = 4,
	Finish = 5,
	Error = 6,
	TimeOut = 7,
};


public enum eHttpType : int
{
	Get = 0,
	Post = 1,
};


public enum eTaskState : int
{
	None = 0,
	SetDecode = 1,
	LoadPack = 2,
	CompressPack = 3,
	Completed = 4,
	Error = 5,
}; // eTaskState	
/// <summary>
/// Same parameters as Unity's log callback, so a matching method can also be added to
/// Application.logMessageReceived.
/// </summary>
public delegate void DebugMessage(string logString, string stackTrace, LogType type);

public enum eAssetTaskType : int{
	Update =0,
	New = 1,
	ForceUpdate =2,
}

public delegate void UpdateAssetsCallback(object parm);


public enum uiState : int
{
	Open=0,
	Close=1,
	Loading=2,
	NotLoad=3,
};


/// <summary>
/// Values start at 1 with no zero member, so an unassigned eRecordEnum names no step.
/// </summary>
public enum eRecordEnum : int{
	
	//OpenApp
	OpenApp = 1,
	//检查版本中...
	CheckUpdate = 2,
	//检查版本完成
	CheckComplete = 3,
	//PreLoad
	PreLoad = 4,
	//加载逻辑脚本中
	EnterLogin = 5,
	ExecuteSDK = 6,
	//完成登陆
	SDKLoginComplete = 7,
	//获取服务器列表
	GetServerList = 8,
	//EnterCreate
	EnterCreateRole = 9,
	//CreateRole
	CreateRole = 10,
	//CreateRoleComplete
	CreateRoleComplete = 11,
}
