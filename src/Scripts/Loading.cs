/*
 * Shows a splash screen and loading bar while Unity loads a scene asynchronously, and reveals the
 * game GUI once the scene reports it is ready. LoadLevel creates the prefab, whose Awake sets the
 * shared static _Instance and builds the splash and bar. The bar then tracks the load progress.
 * The loaded scene calls LevelLoaded, which fades, shows the GUI and destroys this object. On
 * scene 0, Awake starts loading MainMenu by itself.
 */
using System.Collections;
using UnityEngine;

public class Loading : MonoBehaviour
{
    private static Loading _Instance;
    
    private GameObject _LoadingPanel;
    private UITexture _LineSprite;
    private UITexture _ProgressSprite;
    
    /// <summary>
    /// Instantiate must come first, because the new object's Awake is what assigns _Instance before
    /// it is used on the next line.
    /// </summary>
    public static void LoadLevel(string levelName)
    {
        // ロード
        Object.Instantiate(Resources.Load("Loading/Loading"));
        
        // ロード処理
        _Instance.LoadLevelInternal(levelName, true);
    }

    public static void LevelLoaded()
    {
        if (_Instance != null)
        {
            _Instance.LevelLoadedInternal();
        }
        else
        {
            ShowGUI();
        }
    }
    
    private void Awake()
    {
        _Instance = this;
        DontDestroyOnLoad(gameObject);
        
        // 画面を初期化
        bool isInitial = (Application.loadedLevel == 0);
        string filename = "Loading/Splash";
        if (isInitial)
        {
            filename += "Initial";
            // The 0.05 gives tolerance at the boundaries. For example, 1136x640 gives 1.775+0.05,
            // which is above 1136/640 and picks _1136x640. 960x640 gives 1.55, which picks
            // _960x640. 1024x768 gives about 1.38, which keeps the plain SplashInitial.
            float aspect = ((float)Screen.width / Screen.height) + 0.05f;
            if (aspect > (1136f / 640f))
            {
                filename += "_1136x640";
            }
            else if (aspect > (960f / 640f))
            {
                filename += "_960x640";
            }
        }
        Texture2D tex = (Texture2D)Resources.Load(filename);
        UITexture splashSprite = Utils.FindNode(transform, "Splash").GetComponent<UITexture>();
        splashSprite.mainTexture = tex;
        // Short textures are scaled up to 768 tall while keeping their aspect. For example,
        // 960x640 gives a scale of 1.2, so the size becomes 1152x768.
        if (tex.height < 768)
        {
            float scale = 768f / tex.height;
            splashSprite.width = Mathf.CeilToInt(tex.width * scale);
            splashSprite.height = 768;
        }
        else
        {
            splashSprite.width = tex.width;
            splashSprite.height = tex.height;
        }
        
        _LoadingPanel = Utils.FindComponent<UIPanel>(transform).gameObject;
        _LoadingPanel.SetActive(false);
        Transform barTransform = Utils.FindNode(_LoadingPanel.transform, "Bar");
        _LineSprite = Utils.FindNode(barTransform, barTransform.name + "_Line").GetComponent<UITexture>();
        Transform progress = Utils.FindNode(barTransform, barTransform.name + "_Progress");
        if (progress != null)
        {
            _ProgressSprite = progress.GetComponent<UITexture>();
        }
        // Starting at 0 collapses the line before the panel is ever shown.
        SetBarProgress(0f);
        
        // ロードレベルが0なら初回ロード
        if (isInitial)
        {
            GameManager.Instance.transform.position = Vector3.zero;
            SoundManager.Instance.transform.position = Vector3.zero;
            
            // レベルロード
            LoadLevelInternal("MainMenu", false);
        }
    }
    
    private void LoadLevelInternal(string levelName, bool withFade)
    {
        StartCoroutine(LoadLevelProcess(levelName, withFade));
    }
    
    private IEnumerator LoadLevelProcess(string levelName, bool withFade)
    {
        if (withFade)
        {
            yield return StartCoroutine(AutoFade.FadeScreenProcess(0.4f, 0f, 0.4f, Color.black));
        }
        
        _LoadingPanel.SetActive(true);
        if (withFade)
        {
            yield return new WaitForSeconds(0.4f);
        }
        // Without a fade, the panel stays up for 1 second before loading begins.
        if (!withFade)
        {
            yield return new WaitForSeconds(1f);
        }
        AsyncOperation async = Application.LoadLevelAsync(levelName);
        
        // Progress is polled once per frame. The final SetBarProgress(1f) fills the bar even if
        // the last reported progress was lower.
        while (!async.isDone)
        {
            SetBarProgress(async.progress);
            yield return new WaitForEndOfFrame();
        }
        SetBarProgress(1f);
    }
    
    private void SetBarProgress(float value)
    {
        // 742 is the full bar width, so a value of 0.5 gives 371. The progress sprite is moved to
        // the line's right end.
        _LineSprite.width = (int)(742f * value);
        if (_ProgressSprite != null)
        {
            _ProgressSprite.transform.localPosition = new Vector3(_LineSprite.transform.localPosition.x + _LineSprite.width, 0f, 0f);
        }
    }

    private void LevelLoadedInternal()
    {
        StartCoroutine(LevelLoadedProcess());
    }

    private IEnumerator LevelLoadedProcess()
    {
        yield return StartCoroutine(AutoFade.FadeScreenProcess(0.4f, 0f, 0.4f, Color.black));
        
        ShowGUI();
        
        // Destroying this object clears the persistent loader, so the next LoadLevel builds a
        // fresh one.
        Destroy(gameObject);
	}

    private static void ShowGUI()
    {
        // The main menu has its own screen, so the game GUI is only shown for other levels.
        if (Application.loadedLevelName != "MainMenu")
        {
            CameraControl.Instance.HideBlackPlane();
            GUIGame.Instance.Show();
        }
    }
}
