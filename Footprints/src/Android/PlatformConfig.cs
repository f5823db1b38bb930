/*
 * Holds fixed platform colors. The active conversation-list color is the grey RGB(111, 111, 111).
 */
namespace Footprints.Android
{
    public static class PlatformConfig
    {
        public static class Color
        {
            public static readonly global::Android.Graphics.Color ConversationListActive =
                new global::Android.Graphics.Color(111, 111, 111);
        }
    }
}
