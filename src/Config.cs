/*
 * Holds scene-set feature flags and settings in one MonoBehaviour that other code reaches through
 * Config.Instance.
 */
using UnityEngine;

public class Config : MonoBehaviour {

    //sington
    private static Config _instance;
    public static Config Instance
    {
        get
        {
            // Lazy lookup: if no Config has run Awake yet, the first one found in the loaded scene
            // becomes the instance, or null if there is none.
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<Config>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        // The first Config to wake keeps the slot; a later duplicate destroys only its own
        // component and leaves its GameObject alive.
        if (_instance == null || _instance == this)
        {
            _instance = this;
        }
        else
        {
            GameObject.Destroy(this);
        }

    }


    public bool UseWWWLoadAsset = false;
    public bool IsDebug = false;
    public bool IsOffLine = false;
    public bool IsRequestCDN = false;//cdn
    public bool UsePNGLoadingTex = true;

    public bool UseSDK = false;//使用支付sdk
    public bool UseUpdateAsset = false;
    public bool OpenPay = false;
    public bool IsGuide = false;
    public bool HttpLoadServerListUrl = true;
    public int LanguageType = 0;
    public int PlatformType = 0;
    public bool bAliyunOSSCND = true;
    public bool IsEncrypt = false;//是否开启解密压缩包

}
