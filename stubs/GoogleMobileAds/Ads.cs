// Stand-in for the Google Mobile Ads service (GoogleMobileAds.Api): prints what it would show, through
// UnityEngine.Engine.log. No network.
using UnityEngine;

namespace GoogleMobileAds.Api;

public class AdRequest
{
    public class Builder
    {
        public AdRequest Build() => new AdRequest();
    }
}

public class AdSize
{
    public static readonly AdSize Banner = new AdSize();
}

public enum AdPosition { Top, Bottom }

public class BannerView
{
    readonly string id;
    readonly AdPosition position;

    public BannerView(string adUnitId, AdSize size, AdPosition position)
    {
        id = adUnitId;
        this.position = position;
    }

    public void LoadAd(AdRequest request) => Engine.log($"Ad: banner loaded ({id})");
    public void Show() => Engine.log($"Ad: banner shown ({id}, {position.ToString().ToLowerInvariant()})");
    public void Hide() => Engine.log($"Ad: banner hidden ({id})");
    public void Destroy() => Engine.log($"Ad: banner destroyed ({id})");
}

public class InterstitialAd
{
    readonly string id;
    bool loaded;

    public InterstitialAd(string adUnitId) { id = adUnitId; }

    public void LoadAd(AdRequest request)
    {
        // This marks the ad as loaded at once, with no request made, whereas the real library
        // loads over the network and reports it as loaded only once an ad has arrived.
        loaded = true;
        Engine.log($"Ad: interstitial loaded ({id})");
    }

    public bool IsLoaded() => loaded;
    public void Show() => Engine.log("Ad: interstitial shown");

    public void Destroy()
    {
        loaded = false;
        Engine.log($"Ad: interstitial destroyed ({id})");
    }
}
