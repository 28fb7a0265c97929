using Xamarin.Forms.Xaml;

// Every XAML file is compiled at build time, so a wrong type, property or event handler in any of
// them fails the build.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
