// Stand-in for Xamarin.Essentials, whose netstandard build only throws: the phone's position comes
// from the phone settings; the share sheet and the browser print what they would open.
using System;
using System.Threading.Tasks;
using PhoneStandIn;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException { }
    public class FeatureNotEnabledException : InvalidOperationException { }
    public class PermissionException : UnauthorizedAccessException { }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var phone = PhoneSettings.Current;
            return Task.FromResult(new Location
            {
                Latitude = phone.Latitude,
                Longitude = phone.Longitude,
                Altitude = phone.Altitude,
                Accuracy = phone.Accuracy,
                Timestamp = DateTimeOffset.UtcNow
            });
        }

        public static Task<Location> GetLastKnownLocationAsync()
        {
            return GetLocationAsync(null);
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath, string contentType)
        {
            FullPath = fullPath;
            ContentType = contentType;
        }
        public string FullPath { get; }
        public string ContentType { get; }
    }

    public class ShareFileRequest
    {
        public ShareFileRequest(string title, ShareFile file)
        {
            Title = title;
            File = file;
        }
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine("[share] " + request.Title + ": " + request.File.FullPath + " (" + request.File.ContentType + ")");
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("[browser] " + uri);
            return Task.FromResult(true);
        }
    }
}
