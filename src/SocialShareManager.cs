using MelriLor.Core;
using System;
using System.Collections;
using UnityEngine;

public class SocialShareManager : Singleton<SocialShareManager>
{
    public Canvas Canvas = null;

    public RectTransform ScreenShotZone;
    
    public GameObject Darkenator;
    public GameObject Flash;

    public bool Rotate2Landscape = false;
    public SocialShareDoomsdayPopulator DoomsdayPopulator = null;

    private string m_facebookShareString;
    private string m_twitterShareString;

    private string m_imagePath;

    public static Action OnShareComplete = null;

    private int m_apocalypseIndex = 0;

	#region Public Interface
	public void DoSocialScreenshot(SocialShareData apocalypseData, SocialShareData environmentData, 
                                    string doomsdayText, string mutantText)
    {
        Darkenator.SetActive(true);

        string socialText = LocalizationManager.Instance.GetLocalizedText(apocalypseData.SocialText.GetRandom(), 
                                "I just caused an atomic meltdown in #DoomsdayClicker! I'm sure everyone's fine!");

        m_facebookShareString = socialText + " http://game-share.example/dc";
        m_twitterShareString = socialText + " http://game-share.example/dc";

        DoomsdayPopulator.Populate(apocalypseData, environmentData, doomsdayText, mutantText);

        ClickerGameController.Instance._clickerUIController.BlockInput();

        Flash.SetActive(true);

        StartCoroutine(DoScreenShot());
    }
	#endregion
	
	#region Internal Functions
	IEnumerator DoScreenShot()
    {
        yield return new WaitForSeconds(0.2f);

        Flash.SetActive(false);

        yield return new WaitForEndOfFrame();

        Vector3[] corners = new Vector3[4];
        ScreenShotZone.GetWorldCorners(corners);

        Vector2 bottomLeft = RectTransformUtility.WorldToScreenPoint(Canvas.worldCamera, corners[0]);
        Vector2 topRight = RectTransformUtility.WorldToScreenPoint(Canvas.worldCamera, corners[2]);
        Vector3 size = topRight - bottomLeft;

        Rect regionToCapture = new Rect(Mathf.Min(bottomLeft.x, topRight.x), Mathf.Min(bottomLeft.y, topRight.y), Mathf.Abs(size.x), Mathf.Abs(size.y));

        int width = (int)regionToCapture.width;
        int height = (int)regionToCapture.height;

		#if !UNITY_EDITOR && (UNITY_IOS || UNITY_ANDROID)
        Debug.Log(string.Format("Screenshot: <{0}, {1}>", width, height));
		#endif

        Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(regionToCapture, 0, 0);

        if (Rotate2Landscape)
        {
            Color32[] pixels = screenShot.GetPixels32();
            Color32[] rotatedPixels = new Color32[pixels.Length];

            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                {
                    rotatedPixels[j + height * (width - i - 1)] = pixels[i + width * j];
                }
            }

            Destroy(screenShot);
            screenShot = new Texture2D(height, width, TextureFormat.RGB24, false);
            screenShot.SetPixels32(rotatedPixels);
        }

        screenShot.Apply();

        byte[] PNG = screenShot.EncodeToPNG();
        Destroy(screenShot);

        // share
        m_imagePath = Application.temporaryCachePath + "/DC_ScreenShot_" + Guid.NewGuid() + ".png";

        if (!string.IsNullOrEmpty(m_imagePath))
        {
            System.IO.File.WriteAllBytes(m_imagePath, PNG);

            Debug.Log(string.Format("Sharing text - {0}, {1}", m_facebookShareString, m_twitterShareString));

			#if !UNITY_EDITOR && UNITY_ANDROID
            if (Singleton<PermissionsManager>.Instance.IsPermissionAllowed(PermissionsManager.Permission.WriteExternalStorage))
            {
                DoAndroidShare();
            }
            else
            {
                //  Should already be permitted before starting screenshot!
                PermissionsManager.PermissionsRequestReturned += OnPermissionsReturned;
                Singleton<PermissionsManager>.Instance.RequestPermissions(PermissionsManager.Permission.WriteExternalStorage);

                yield return new WaitForEndOfFrame();
                yield break;
            }
            #endif
        }

        // Return to game after a short period
        yield return new WaitForEndOfFrame();
        HideShareScreen();
    }

    void DoAndroidShare()
    {
        if (string.IsNullOrEmpty(m_imagePath))
        {
            return;
        }

        AndroidJavaClass unityPlayerClazz = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject current = unityPlayerClazz.GetStatic<AndroidJavaObject>("currentActivity");

        // Create the intent to be packaged
        AndroidJavaObject shareIntent = new AndroidJavaObject("android.content.Intent", new object[] { "android.intent.action.SEND" });

        shareIntent.Call<AndroidJavaObject>("putExtra", new object[] { "android.intent.extra.TEXT", m_twitterShareString });
        AndroidJavaClass uriClazz = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject uriImage = uriClazz.CallStatic<AndroidJavaObject>("parse", new object[] { "file://" + m_imagePath });

        // Put the image into the intent
        shareIntent.Call<AndroidJavaObject>("putExtra", new object[] { "android.intent.extra.STREAM", uriImage });
        shareIntent.Call<AndroidJavaObject>("setType", new object[] { "image/png" });

        // Invoke the intent
        current.Call("startActivity", new object[] { shareIntent.CallStatic<AndroidJavaObject>("createChooser", new object[] { shareIntent, "Share" }) });
    }

    void OnPermissionsReturned(bool allowed)
    {
        PermissionsManager.PermissionsRequestReturned -= OnPermissionsReturned;

        if (allowed)
        {
            DoAndroidShare();
        }

        HideShareScreen();
    }

    public void OnPostFailed(string error)
    {
        Debug.Log("Social Share Error:" + error);
    }

    public void OnPostSent(string channel)
    {
        Debug.Log("Social Share Finished");

        ClickerAnalytics.Instance.ReportSocialShare(m_apocalypseIndex, channel);
    }
	
	public void HideShareScreen()
	{
        Darkenator.SetActive(false);
        ClickerGameController.Instance._clickerUIController.UnblockInput();
        DoomsdayPopulator.Clear();

        if (OnShareComplete != null)
        {
            OnShareComplete();
        }
	}

    public void SetSharedApocalypseIndex(int index)
    {
        m_apocalypseIndex = index;
    }
	#endregion
}
