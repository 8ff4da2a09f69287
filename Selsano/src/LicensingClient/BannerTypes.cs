using System;

namespace Selsano.LicensingClient
{
    /// <summary>
    /// Licence bit flags; values are powers of two so several can be combined in one int mask.
    /// </summary>
    [Serializable]
    [Flags]
    public enum BannerTypes
    {
        /// <summary>
        /// Allow left and right banner, aka Advertisement Board
        /// </summary>
        LeftRigth = 0x0001,
        /// <summary>
        /// Allow Top and Bottom banners, aka Advertisement banner
        /// </summary>
        TopBottom = 0x0002,
        /// <summary>
        /// Allow Top and Bottom split banners, aka random line advertisement
        /// </summary>
        SplitBanners = 0x0004,
        /// <summary>
        /// Licence flag for text ads; independent of the client AdText value 0.
        /// </summary>
        AdText = 0x0008
    }
}
