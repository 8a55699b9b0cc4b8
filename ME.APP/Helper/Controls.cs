using Xamarin.Forms;

namespace ME.APP.Helper
{
    // The app's own controls; a phone's renderers give them their look (round buttons, gray borders,
    // entries without an underline).
    public class CustomButton : Button
    {
    }

    public class CustomGrayBorderEntry : Entry
    {
    }

    public class PlainCustomEntry : Entry
    {
    }

    public class CustomPicker : Picker
    {
    }
}
