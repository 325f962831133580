/*
 * A Xamarin.Forms page that lists six alert settings, each showing its current value from
 * MotorInterface.Singleton.AlertManagerObject. Tapping a row opens an action sheet of translated
 * choices. The untranslated choice is written back to the matching alert-manager property. The
 * list is then rebuilt from the manager and rebound, so the row shows the new value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxsatraSDK;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;


namespace ZalvaLix.Widgets
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Alerts : ContentPage
	{
		/// <summary>
		/// Backing store for Items; assigning through Items also raises a change notification for
		/// "Items".
		/// </summary>
		public List<menuitem> _mlist;
		public List<menuitem> Items 
		{
			get { return _mlist; }
			set { _mlist = value; OnPropertyChanged("Items"); }
		}

		/// <summary>
		/// SetValue is the key the tap handler switches on, Name is the translated label, and
		/// AvailableChoices holds untranslated values that are translated only when shown.
		/// </summary>
		public class menuitem
		{
			public string SetValue { get; set; }
			public string Name { get; set; }
			public string CurrentChoice { get; set; }
			public List<string> AvailableChoices { get; set; }
		}

		public Alerts()
		{
			InitializeComponent();

			//set using safearea for iphone X and above
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
			// Makes the page its own binding source.
			BindingContext = this;

			// Must run before ItemsSource is assigned, or the list view would be bound to a null
			// list.
			CreateItems();

			//fill local list view
			MyListView.ItemsSource = Items;
		}


		public void CreateItems()
		{
			// Current values are read from the alert manager on each call, so calling again after
			// a change picks up the new setting.
			Items = new List<menuitem>
		{
				new menuitem { SetValue = "Differential" , Name =Translator.Translate("Differential"),CurrentChoice = MotorInterface.Singleton.AlertManagerObject.Differential,
					AvailableChoices = new List<string> { "Off", "Any DGNSS", "RTK Fixed/Float", "RTK Float" } },
				
				new menuitem { SetValue = "3DRMS", Name =Translator.Translate("3D RMS"),CurrentChoice = Translator.Translate(MotorInterface.Singleton.AlertManagerObject._3dRMS),
					AvailableChoices = new List<string> { "Off", "2.5cm", "3cm", "5cm", "10cm", "15cm", "30cm", "50cm", "1m", "2m", "5m", "15m" } },
				
				new menuitem { SetValue = "HRMS" , Name =Translator.Translate("Horizontal RMS"),CurrentChoice = MotorInterface.Singleton.AlertManagerObject.HRMS,
					AvailableChoices = new List<string> { "Off", "2.5cm","3cm", "5cm", "10cm", "15cm", "30cm", "50cm", "1m", "2m", "5m", "15m" } },
				
				new menuitem { SetValue = "PDOP", Name =Translator.Translate("PDOP"),CurrentChoice = MotorInterface.Singleton.AlertManagerObject.PDOP,
					AvailableChoices = new List<string> { "Off", "1", "2", "3", "4", "5", "8", "10" } },

				new menuitem { SetValue = "SV", Name =Translator.Translate("Satellites Visible"),CurrentChoice = MotorInterface.Singleton.AlertManagerObject.SVVisible,
					AvailableChoices = new List<string> { "Off", "1", "2", "3", "4", "5", "8", "10" } },
				
				new menuitem { SetValue = "DiffAge", Name =Translator.Translate("Differential Age"),CurrentChoice = MotorInterface.Singleton.AlertManagerObject.DiffAge,
					AvailableChoices = new List<string> { "Off", "5sec", "10sec", "20sec", "45sec", "1min", "5min" } }
								
		};


		}



		/// <summary>
		/// Maps translated labels back to raw values, shows them, stores the raw pick on the alert
		/// manager, and then refreshes the list.
		/// </summary>
		async void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
		{
			if (e.Item == null)
				return;

			var menuChosen = (menuitem)e.Item;
			var Correspondance = new Dictionary<string, string>();

			//fill action sheet available choices
			for (int x = 0; x < menuChosen.AvailableChoices.Count; x++)
			{
				// Keys are display text and values are raw choices; if two choices translated to
				// the same text, Dictionary.Add would throw.
				Correspondance.Add(Translator.Translate(menuChosen.AvailableChoices[x]),menuChosen.AvailableChoices[x]);
			}

			//display action sheet and get action
			var SelectionDone=await DisplayActionSheet("Please select", Translator.Translate("Cancel"), null, Correspondance.Keys.ToArray());
		
			// Null means the sheet was dismissed; the translated Cancel text is not a key, so
			// cancelling also returns here without changing anything.
			if (SelectionDone == null || !Correspondance.ContainsKey(SelectionDone))
				return;

			// The stored value is the untranslated choice, for example "5cm" and not its
			// translated label.
			var ActionChosen = Correspondance[SelectionDone];

			//set motor interface accordingly
			switch (menuChosen.SetValue)
			{
				// A SetValue that matches no case changes nothing, but the list is still rebuilt
				// below.
				case "Differential":
					MotorInterface.Singleton.AlertManagerObject.Differential = ActionChosen;
					break;

				case "3DRMS":
					MotorInterface.Singleton.AlertManagerObject._3dRMS = ActionChosen;
					break;

				case "HRMS":
					MotorInterface.Singleton.AlertManagerObject.HRMS = ActionChosen;
					break;

				case "PDOP":
					MotorInterface.Singleton.AlertManagerObject.PDOP = ActionChosen;
					break;

				case "SV":
					MotorInterface.Singleton.AlertManagerObject.SVVisible = ActionChosen;
					break;


				case "DiffAge":
					MotorInterface.Singleton.AlertManagerObject.DiffAge = ActionChosen;
					break;
			}

			//re-create items
			CreateItems();

			// Clearing ItemsSource before reassigning it makes the list view drop its old rows and
			// bind to the rebuilt list.
			MyListView.ItemsSource = null;
			MyListView.ItemsSource = Items;

			((Xamarin.Forms.ListView)sender).SelectedItem = null;
		}

		/// <summary>
		/// Translated page title, looked up again on each read.
		/// </summary>
		public string SettingLabel
		{
			get { return Translator.Translate("Alerts"); }
		}
	}
}
