namespace GoogleMobileAds.Api
{
        /// <summary>
        /// Enumeration for the ADNative ad type.
        /// </summary>
    public enum NativeAdType
    {
        /// <summary>
        /// Custom template native ad.
        /// </summary>
        CustomTemplate,
    }
        /// <summary>
        /// The gender for targeting ads.
        /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Gender is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// Gender is male.
        /// </summary>
        Male,

        /// <summary>
        /// Gender is female.
        /// </summary>
        Female,
    }
}
