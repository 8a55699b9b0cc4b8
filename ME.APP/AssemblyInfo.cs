using Xamarin.Forms.Xaml;

// Every page's XAML is compiled at build time (XamlC).
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
