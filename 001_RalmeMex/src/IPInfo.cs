/*
 * Describes an IP address by country, city, map position and host name, sharing one cached entry
 * among addresses in the same IPv4 /24 block. The first instance for a block stores itself in the
 * cache, fills what it can from IPData and starts LoadAsync in the background. Later instances
 * attach to that entry and copy its fields when it reports an update, or at once if it has loaded.
 * Callers register with RunUpdateHandler or AddUpdateHandler; OnUpdate queues through AsyncManager
 * a call of all registered handlers and then clears them. The map methods build URLs from the
 * stored position and names.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Configuration;

namespace RalmeMex
{
    public class IPInfo
    {
        /// <summary>
        /// Entries are only added, never removed, and every access is made while locked on the
        /// dictionary itself.
        /// </summary>
        private static Dictionary<string, IPInfo> cache = new Dictionary<string, IPInfo>();

        private string _ip;
        private string _country;
        private string _city;
        private string _position;
        private string _hostname;
        private bool _error;
        private bool _loaded = false;

        public string IPAddress { get { return _ip; } }
        public string Position { get { return _position; } }
        public string Country { get { return _country; } }
        public string City { get { return _city; } }
        public string Hostname { get { return _hostname; } }
        /// <summary>
        /// Memoised display text; the constructor may set it from IPData before loading ends, and
        /// once set it is returned even if loading later fails.
        /// </summary>
        private string _countrycity;
        public string CountryAndCity
        {
            get
            {
                if (!string.IsNullOrEmpty(_countrycity))
                    return _countrycity;

                // not loaded yet
                if (!_loaded)
                    return "";

                // error while loading
                if (_error)
                    return "";

                // country is empty
                if (string.IsNullOrEmpty(_country))
                    return _city;

                // Only the text inside the last parentheses is kept: country "Xland (XL)" with
                // city "Town" gives "Town,XL". Results with an empty city are returned without
                // being stored.
                int lparen = _country.LastIndexOf('(');
                int rparen = _country.LastIndexOf(')');
                if (lparen > -1 && rparen > -1 && rparen > lparen)
                {
                    if (string.IsNullOrEmpty(_city))
                        return _country.Substring(lparen + 1, rparen - lparen - 1);
                    else
                        _countrycity = _city + "," + _country.Substring(lparen + 1, rparen - lparen - 1);
                }
                else
                {
                    if (string.IsNullOrEmpty(_city))
                        return _country;
                    else
                        _countrycity = _city + "," + _country;
                }
                return _countrycity;
            }
        }
        public bool Error { get { return _error; } }
        public bool Loaded { get { return _loaded; } }

        /// <summary>
        /// False only when the setting exists and is empty; a missing key reads as null, which
        /// differs from "" and so gives true.
        /// </summary>
        public static bool ShowMap
        {
            get
            {
                if (System.Configuration.ConfigurationManager.AppSettings["GoogleMapKey"] == "")
                    return false;
                return true;
            }
        }

        /// <summary>
        /// A missing or empty setting is replaced by a fixed placeholder text, so the map URL
        /// always carries some key.
        /// </summary>
        private static string GoogleMapKey
        {
            get
            {
                string key = System.Configuration.ConfigurationManager.AppSettings["GoogleMapKey"];
                if (string.IsNullOrEmpty(key))
                    key = "YOUR_GOOGLE_MAPS_API_KEY";
                return key;
            }
        }

        /// <summary>
        /// Position, City and Country go into the query strings without URL encoding.
        /// </summary>
        public string GetMapImageUrl()
        {
            return string.Concat(
                @"https://maps.googleapis.com/maps/api/staticmap?center=" + Position + "&markers=" + Position + "&zoom=4&size=512x256&key=" + GoogleMapKey);
        }

        public string GetMapPageUrl()
        {
            return string.Concat(
                @"https://maps.google.com/?ie=UTF8&ll=" + Position + "&q=" + City + " " + Country + "&z=4");
        }

        public string GetMapEmbedUrl()
        {
            return string.Concat(
                @"http://maps.google.com/?ie=UTF8&ll=" + Position + "&q=" + City + " " + Country + "&z=4&output=embed");
        }

        public IPInfo(string ipaddr, IPData ipdata)
        {
            _country = "";
            _city = "";
            _position = "";
            _hostname = "";

            _ip = ipaddr;

            string ipcache = ipaddr;
            string[] parts = ipaddr.Split('.');
            if (parts.Length == 4)
            {
                parts[3] = "128";
                ipcache = string.Join(".", parts);
            }
            lock (cache)
            {
                IPInfo info;
                if (cache.TryGetValue(ipcache, out info))
                {
                    // The copy runs when the shared entry updates, or immediately if it has
                    // loaded, and then raises this instance's own update for its subscribers.
                    info.RunUpdateHandler(delegate(object sender, EventArgs args)
                        {
                            this._countrycity = info._countrycity;
                            this._country = info._country;
                            this._city = info._city;
                            this._error = info._error;
                            this._loaded = info._loaded;
                            this._position = info._position;
                            // The host name belongs to one exact address, so it is copied only
                            // when the shared entry was built for this same address.
                            if (info._ip == this._ip)
                                this._hostname = info._hostname;
                            OnUpdate();
                        });
                    // An instance built this way never enters the cache and starts no load of its
                    // own.
                    return;
                }

                // With no data passed in, IPData.GetCache supplies whatever is already held for
                // the address.
                if (ipdata == null)
                    ipdata = IPData.GetCache(IPAddress);
                if (ipdata != null)
                {
                    _country = ipdata.CountryName;
                    _city = ipdata.City;
                    _position = ipdata.Location;
                    if (string.IsNullOrEmpty(_country))
                        _countrycity = _city;
                    else if (string.IsNullOrEmpty(_city))
                        _countrycity = _country;
                    else
                        _countrycity = _city + "," + _country;
                }

                // Registering before the load starts lets later instances in the same block attach
                // here instead of loading again.
                cache.Add(ipcache, this);
                Action<object> action = this.LoadAsync;
                // BeginInvoke runs LoadAsync on another thread; no callback is given and the call
                // is never awaited.
                action.BeginInvoke(null, null, null);
            }
        }

        /// <summary>
        /// Either outcome marks the instance loaded and fires OnUpdate; on failure errormsg, still
        /// null, fills country and city, and CountryAndCity returns "" unless it was already set.
        /// An exception is dropped and leaves _loaded false, so handlers keep subscribing and
        /// waiting.
        /// </summary>
        private void LoadAsync(object state)
        {
            try
            {
                string errormsg = null;
                if (!GetIpData(_ip, ref _country, ref _city, ref _position, ref _hostname, ref errormsg))
                {
                    this._error = true;
                    this._country = errormsg;
                    this._city = errormsg;
                    this._position = "";
                    this._hostname = "";
                    this._loaded = true;
                    OnUpdate();
                    return;
                }
                this._loaded = true;
                OnUpdate();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike RunUpdateHandler, does nothing once loaded; otherwise it subscribes and also
        /// calls the handler at once if a position is known, so the handler can run twice.
        /// </summary>
        public void AddUpdateHandler(EventHandler handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");
            if (_loaded)
                return;

            lock (this)
            {
                this.Update += handler;
                if (!string.IsNullOrEmpty(this._position))
                    handler(this, EventArgs.Empty);
            }
        }

        public void RunUpdateHandler(EventHandler handler)
        {
            RunUpdateHandler(handler, false);
        }

        /// <summary>
        /// With waitdns false a handler added while a position is known runs now and again after
        /// the host-name lookup; with true it waits for that update. Once loaded, the handler runs
        /// immediately without subscribing.
        /// </summary>
        public void RunUpdateHandler(EventHandler handler, bool waitdns)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");

            if (_loaded)
            {
                handler(this, EventArgs.Empty);
                return;
            }

            lock (this)
            {
                this.Update += handler;
                if (!waitdns && !string.IsNullOrEmpty(this._position))
                    handler(this, EventArgs.Empty);
            }
        }

        private event EventHandler Update;
        /// <summary>
        /// Handlers run from an AsyncManager callback under the same instance lock that guards
        /// subscription; the event is cleared after firing, so each subscription runs at most once.
        /// </summary>
        private void OnUpdate()
        {
            AsyncManager.AddCallback(delegate()
                {
                    lock (this)
                    {
                        if (Update != null)
                        {
                            Update(this, EventArgs.Empty);
                            Update = null;
                        }
                    }
                });
        }

        /// <summary>
        /// DNS failures are ignored and leave the host name as it was. Success depends only on
        /// location already being set, here the position taken from IPData; country, city and
        /// errormsg are left untouched.
        /// </summary>
        private static bool GetIpData(string ipAddress,
            ref string country, ref string city, ref string location, ref string hostname, ref string errormsg)
        {
            try
            {
                hostname = Dns.GetHostEntry(ipAddress).HostName;
            }
            catch
            {
            }
            if (!string.IsNullOrEmpty(location))
            {
                return true;
            }
            return false;
        }
    }
}
