/*
 * Form settings: bounds are nullable, so null means none are set, plus a locale file name.
 */
using GUICore;
namespace GUICore {
    public interface IGUIFormSettings {
        Rect? FormBounds { get; set; }
        string LocaleFile { get; set; }
    }
}
