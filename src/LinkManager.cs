/*
 * Opens store pages. RateApp opens the store link directly, and ShareAppOnFacebook URI-escapes the
 * same link and wraps it in a Facebook share URL.
 */
using System;
using UnityEngine;

public class LinkManager
{
    private const string androidAppStoreLink = "market://details?id=com.EvvaTra.Pongoal";
    private const string windowsPhoneAppStoreLink = "";
    private const string iosAppStoreLink = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
    private const string windowsAppStoreLink = "";

    public void ShareAppOnFacebook()
    {
        string marektLink = GetMarektLink();
        string facebookShareLink = "https://www.facebook.com/sharer/sharer.php?u=" + Uri.EscapeUriString(marektLink);

        Application.OpenURL(facebookShareLink);
    }

    public void RateApp()
    {
        Application.OpenURL(GetMarektLink());
    }

    /// <summary>
    /// Returns the Android store link constant on every platform.
    /// </summary>
    static string GetMarektLink()
    {
        return androidAppStoreLink;
    }
}
