/*
 * Lists the server features as an enum. Each member carries a SpecialAttr with a display text and
 * a lower-case key; no two members share a key or a display text. The members have no explicit
 * values, so they are numbered from 0 in the order written. Inserting or moving a member changes
 * the number of every member after it.
 */
namespace FenroZo.Code.DataTypes
{
    /// <summary>
    /// What a server is good for; VpnServer.GSpecial reads each member's SpecialAttr for the
    /// display name and the icon under Resources/Images/Provider.
    /// </summary>
    public enum ServerSpecial
    {
        [SpecialAttr("ABC iView", "abciview")]
        ABCiView,
        [SpecialAttr("AXN", "axn")]
        AXN,
        [SpecialAttr("BBC iPlayer", "bbc")]
        BBC,
        [SpecialAttr("P2P", "p2p")]
        P2P,
        [SpecialAttr("Brazil MTV", "brazilmtv")]
        BrazilMTV,
        /// <summary>
        /// The member name uses an underscore, but its key is "canal13", with no separator.
        /// </summary>
        [SpecialAttr("Canal 13", "canal13")]
        Canal_13,
        [SpecialAttr("FOUR", "four")]
        FOUR,
        [SpecialAttr("France TV", "francetv")]
        FranceTV,
        [SpecialAttr("HKTV", "hktv")]
        HKTV,
        [SpecialAttr("Hulu", "hulu")]
        Hulu,
        [SpecialAttr("Mako TV", "makotv")]
        MakoTV,
        [SpecialAttr("Netflix", "netflix")]
        Netflix,
        [SpecialAttr("ORF", "orf")]
        Orf,
        [SpecialAttr("ORT", "ort")]
        Ort,
        [SpecialAttr("Plus 7", "plus7")]
        Plus7,
        [SpecialAttr("Polsat", "polsat")]
        Polsat,
        [SpecialAttr("Pro TV", "protv")]
        Protv,
        [SpecialAttr("Puls4", "puls4")]
        Puls4,
        [SpecialAttr("RUV TV", "ruvtv")]
        RUVTV,
        [SpecialAttr("Rai TV", "rai")]
        Rai,
        [SpecialAttr("Rede Bandeirantes", "redebandeirantes")]
        RedeBandeirantes,
        [SpecialAttr("Skjareinn", "skjareinn")]
        Skjareinn,
        [SpecialAttr("Sky TV", "sky")]
        Sky,
        [SpecialAttr("TV 3", "tv3")]
        TV3,
        [SpecialAttr("TV3 Play", "tv3play")]
        Tv3Play,
        [SpecialAttr("TVP", "tvp")]
        TVP,
        [SpecialAttr("Toggle", "toggle")]
        Toggle,
        [SpecialAttr("ZDF", "zdf")]
        Zdf,
        [SpecialAttr("Zattoo", "zattoo")]
        Zattoo,
        [SpecialAttr("Nippon TV", "nippontv")]
        NipponTV,
        [SpecialAttr("Yle TV", "yletv")]
        YleTV,
        [SpecialAttr("Katsomo", "katsomo")]
        Katsomo,
        /// <summary>
        /// The display text alone would not tell this member from Canal_13; the keys
        /// "canal3moldova" and "canal13" do.
        /// </summary>
        [SpecialAttr("Canal 3", "canal3moldova")]
        Canal3Moldova,
        [SpecialAttr("Prime", "primemoldova")]
        PrimeMoldova,
        /// <summary>
        /// These two display texts match two group titles that the dynamic server list test
        /// expects.
        /// </summary>
        [SpecialAttr("Onion over VPN", "onion")]
        Onion,
        [SpecialAttr("Double VPN", "doublevpn")]
        DoubleVPN
    }
}
