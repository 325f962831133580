/*
 * Reads an embedded image resource by its manifest name, resizes it to 100 by 100, saves it in the
 * personal folder and returns a file-backed ImageSource. Results are kept per name in a shared
 * static cache, used by both XAML (ProvideValue) and code (FromSourceID).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOPath = System.IO.Path;

namespace ZalvaLix.Extensions
{
  /// <summary>
  /// ContentProperty lets XAML give the resource name as the extension's content instead of naming
  /// Source.
  /// </summary>
  [ContentProperty("Source")]
  public class ImageResourceExtension : IMarkupExtension
  {
    public string Source { get; set; }
    static Dictionary<string, ImageSource> cached = new Dictionary<string, ImageSource>();

    public static object FromSourceID(string source)
    {
      return load(source);
    }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
      return load(Source);
    }

    private static object load(string source)
    {
      if (source == null)
        return null;
      if (cached.ContainsKey(source))
        return cached[source];
      lock (cached)
      {
        var assembly = typeof(ImageResourceExtension).GetTypeInfo().Assembly;
        byte[] img;
        using (var stream = assembly.GetManifestResourceStream(source))
        {
          var sz = stream.Length;
          img = new byte[sz];
          stream.Read(img, 0, (int)sz);
        }
        string r = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        // The file name is "test" followed by the full resource name.
        string tempPath = IOPath.Combine(r, "test"+source);
        // A file left from an earlier run is reused as is, so resizing and writing happen only
        // when it is absent.
        if (!File.Exists(tempPath))
        {
          img = Ixsatra.Droid.ImageScaller.ResizeImage(img, 100.0f, 100.0f);
          File.WriteAllBytes(tempPath, img);
        }
        var g = ImageSource.FromFile(tempPath);
        cached.Add(source,g);
        return cached[source];
      }
    }
  }
}
