namespace BrilaBex {
    /// <summary>
    /// MoPub ad unit ids of one platform; an empty id means that kind of ad is not used.
    /// </summary>
    [System.Serializable]
    public class AdvertUnits {
        public string bannerAdUnit;
        public string interstitialAdUnit;
        public string rewardedVideoAdUnit;

        public AdvertUnits () {
        }

        public AdvertUnits (string bannerAdUnit, string interstitialAdUnit, string rewardedVideoAdUnit) {
            this.bannerAdUnit = bannerAdUnit;
            this.interstitialAdUnit = interstitialAdUnit;
            this.rewardedVideoAdUnit = rewardedVideoAdUnit;
        }
    }
}
