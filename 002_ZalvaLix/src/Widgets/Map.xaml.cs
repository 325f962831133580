/*
 * Shows a map that opens centered on the current position from MotorInterface. On each "Position"
 * refresh it re-centers when the position has left the visible area, unless the map changed in the
 * last 10 seconds. Dispose must be called to detach from the singleton's event.
 */
using System;
using IxsatraSDK;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZalvaLix.Widgets
{
	public partial class Map : ContentView
	{

		public void Dispose()
		{
			MotorInterface.Singleton.RefreshEvent -= Singleton_RefreshEvent;
		}

		/// <summary>
		/// Any property change on MyMap resets this, which holds off auto-recentering for 10
		/// seconds.
		/// </summary>
		DateTime lasttouch = DateTime.MinValue;
		private bool m_showicons = true;
		public Map()
		{
			InitializeComponent();
			BindingContext = this;
			MyMap.PropertyChanged += (e, f) => { lasttouch = DateTime.Now; };
			MyMap.IsShowingUser = true;
			MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent;
			var latitude = MotorInterface.Singleton.PositionObject.Latitude;
			var longitude = MotorInterface.Singleton.PositionObject.Longitude;
			// With an unknown (NaN) coordinate, the map keeps its default region.
			if (!double.IsNaN(latitude) && !double.IsNaN(longitude))
				MyMap.MoveToRegion(new Xamarin.Forms.Maps.MapSpan(new Xamarin.Forms.Maps.Position(latitude, longitude), .002, .002));
		}

		private void Singleton_RefreshEvent(string Variable)
		{
			if (Variable == "Position" && (DateTime.Now.Subtract(lasttouch).TotalSeconds > 10))
			{
				// Map calls are made on the UI thread.
				Device.BeginInvokeOnMainThread(async () =>
				{
					MapSpan span = MyMap.VisibleRegion;
					var latitude = MotorInterface.Singleton.PositionObject.Latitude;
					var longitude = MotorInterface.Singleton.PositionObject.Longitude;
					// If the center is 50 and LatitudeDegrees is 0.002, the view spans
					// 49.999–50.001, so 50.0015 re-centers while keeping the zoom.
					if (span != null)
						if (latitude < span.Center.Latitude - (span.LatitudeDegrees / 2) || latitude > span.Center.Latitude + (span.LatitudeDegrees / 2) || longitude < span.Center.Longitude - (span.LongitudeDegrees / 2) || longitude > span.Center.Longitude + (span.LongitudeDegrees / 2))
							MyMap.MoveToRegion(new Xamarin.Forms.Maps.MapSpan(new Xamarin.Forms.Maps.Position(latitude, longitude), span.LatitudeDegrees, span.LongitudeDegrees));
				});
			}
		}


		public void OnExtraClicked(object sender, EventArgs e)
		{
			Navigation.PushAsync(new Extras());
		}
		public void OnFullscreenClicked(object sender, EventArgs e)
		{
			Navigation.PushAsync(new FullscreenMap());
		}


		public static readonly BindableProperty ShowingIcons =
			BindableProperty.CreateAttached("ShowIcons", typeof(bool), typeof(Map), true,
			BindingMode.OneWay);
		/// <summary>
		/// Setting false hides both icons, but setting true does not show them again.
		/// </summary>
		public bool ShowIcons
		{
			get { return (bool)GetValue(ShowingIcons); }
			set
			{
				SetValue(ShowingIcons, value);
				if (!value)
				{
					ExtraIcon.IsVisible = false;
					FullScreenIcon.IsVisible = false;
				}
			}
		}
		public static LocationMenu mm = null;

	}
}
