using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace ZalvaLix.Droid
{
    [Activity(Label = "ZalvaLix", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The phrase list ships with the app; it is put in the data folder, where Translator
            // reads it, when no copy is there yet.
            var files = new Zaltatia.IO.Files.PlateformFileManager(true);
            if (!files.Exist("dict.json"))
                using (var stream = typeof(MainActivity).Assembly.GetManifestResourceStream("dict.json"))
                using (var copy = new System.IO.MemoryStream())
                {
                    stream.CopyTo(copy);
                    files.WriteAllByte("dict.json", copy.ToArray());
                }

            global::Xamarin.Forms.Forms.Init(this, bundle);
            Zaltatia.IO.GPS.PlateformInternalPositionning.cnt = this;
            LoadApplication(new App());
        }
    }
}
