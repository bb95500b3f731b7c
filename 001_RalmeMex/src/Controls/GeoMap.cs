using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace RalmeMex.Controls
{
	/// <summary>
	/// Where the visitor is: the place the server gave for the address (IPData) and its host name
	/// (IPInfo), with the map of the position when maps are on (app setting GoogleMapKey not
	/// empty) and a link that opens it in the browser.
	/// </summary>
	public class GeoMap : UserControl
	{
		public string UnknownText = "The visitor's location is not known.";
		public string OpenMapText = "Open the map";

		readonly Label _place = new Label() { Name = "placeLabel", Dock = DockStyle.Top, AutoSize = false };
		readonly LinkLabel _link = new LinkLabel() { Name = "mapLink", Dock = DockStyle.Top, Enabled = false };
		readonly PictureBox _map = new PictureBox() { Name = "mapPicture", Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };

		public GeoMap(ChatCustomer customer)
		{
			_place.Height = MyApp.CalcSizeByDPI(80);
			_link.Text = OpenMapText;
			Controls.Add(_map);
			Controls.Add(_link);
			Controls.Add(_place);
			_link.LinkClicked += delegate { Process.Start((string)_link.Tag); };
			MyApp.Init(this);

			ShowPlace(customer.IPAddress, customer.IPData, "");
			if (string.IsNullOrEmpty(customer.IPAddress))
				return;
			IPInfo info = new IPInfo(customer.IPAddress, customer.IPData);
			info.RunUpdateHandler(delegate
			{
				if (IsDisposed)
					return;
				ShowPlace(customer.IPAddress, customer.IPData, info.Hostname);
				if (string.IsNullOrEmpty(info.Position))
					return;
				// Runs again once the host name is known.
				_link.Enabled = true;
				_link.Tag = info.GetMapPageUrl();
				if (IPInfo.ShowMap && _map.ImageLocation == null)
					_map.LoadAsync(info.GetMapImageUrl());
			});
		}

		void ShowPlace(string ip, IPData data, string hostname)
		{
			if (data == null)
			{
				_place.Text = UnknownText + Environment.NewLine + ip + " " + hostname;
				return;
			}
			_place.Text = string.Join(", ", new[] { data.City, data.RegionName, data.CountryName + " (" + data.CountryCode + ")" }.Where(s => !string.IsNullOrEmpty(s)))
				+ Environment.NewLine + data.Location
				+ Environment.NewLine + ip + " " + hostname;
		}
	}
}
