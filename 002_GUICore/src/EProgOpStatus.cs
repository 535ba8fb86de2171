/*
 * Status values for a program operation. Each value carries a localised text id, a named text
 * colour and a dot style colour, and NotReady and Disabled also carry fallback text.
 */
namespace GUICore
{
    public enum EProgOpStatus
    {
        [Localised(5001)][Colour("Red")][DotStyle("Red")]Unknown,
        [Localised(5002)][Colour("Blue")][DotStyle("DodgerBlue")]Monitoring,
        [Localised(5003)][Colour("DarkGreen")][DotStyle("GreenYellow")]Running,
        [Localised(5004)][Colour("Red")][DotStyle("Red")]Failed,
        [Localised(5005)][Colour("Green")][DotStyle(0xFF5AD75A)]Success,
        [Localised(5006)][Colour("Green")][DotStyle("SpringGreen")]Ready,
        [Localised(5007, "Not Ready")][Colour("Gray")][DotStyle("LightGray")]NotReady,
        /// <summary>
        /// Disabled is the only value that passes a second argument, false, to DotStyle.
        /// </summary>
        [Localised(5009, "Disabled")][Colour("Gray")][DotStyle("LightGray", false)]Disabled
    }
}
