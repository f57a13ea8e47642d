/*
 * Runs a rate screen. It fetches buy and sale rates, a per-date rate history and ad texts as JSON
 * from one service URL, and converts between the AmountUsd and AmountTry fields at an editable
 * Rate. OnCreate wires the views and handlers and starts the version check, which either shows a
 * blocking update dialog or starts the ad rotation; OnResume resets the date to today and loads
 * the rates and the history. Every request goes through GetJson from async void methods that
 * swallow their errors, and all of them reuse the jsonString and jsonArray fields. Five timers
 * chain the ad texts in a loop, and a sixth re-enables the refresh controls after a refresh.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using Android.OS;
using System.Threading.Tasks;
using System.Net;
using System.Json;
using System.IO;
using Android.Support.V7.App;
using Plugin.Connectivity;
using Android.Views;
using Android.Views.Animations;
using System.Globalization;
using System.Collections.Generic;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;

namespace GartaNix
{
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.AppCompat.Light.NoActionBar.FullScreen", MainLauncher = true)]
    public class MainActivity : AppCompatActivity
    {
        [Obsolete]
        ProgressDialog pd;
        TextView tBuyRate;
        TextView tSaleRate;
        TextView date1;
        EditText Rate;
        EditText AmountUsd;
        EditText AmountTry;
        ImageView Refresh, UpArrow, DownArrow;
        TextView ADs;
        TextView tLastUpdate;
        ImageView updaterates, updaterates2;

        /// <summary>
        /// t1 to t5 show ad1 to ad5 in turn. Each one stops itself and starts the next, and t5
        /// restarts t1; t6 ends the refresh lockout.
        /// </summary>
        System.Timers.Timer t1 = null;
        System.Timers.Timer t2 = null;
        System.Timers.Timer t3 = null;
        System.Timers.Timer t4 = null;
        System.Timers.Timer t5 = null;
        System.Timers.Timer t6 = null;

        /// <summary>
        /// datebefore holds the date text shown before a picker opened and is restored when a
        /// history load fails; ad1 to ad5 are filled by LoadAds.
        /// </summary>
        string datebefore, ad1, ad2, ad3, ad4, ad5;
        /// <summary>
        /// Converter direction. It is true after a focus change on AmountUsd, so edits compute
        /// AmountTry from AmountUsd; it is false after a focus change on AmountTry or Rate, so
        /// edits compute AmountUsd from AmountTry.
        /// </summary>
        bool cal;
        RatesByDateDa adp;
        ListView listView;
        /// <summary>
        /// One list instance serves the activity's whole lifetime and each adapter wraps it, so
        /// clearing it changes what the list view shows.
        /// </summary>
        readonly List<RatesByDate> list = new List<RatesByDate>();
        string jsonString;
        JArray jsonArray;
        /// <summary>
        /// Compared with the versionID returned by the service; any other value brings up the
        /// update dialog.
        /// </summary>
        readonly int CVID = 2;
        /// <summary>
        /// Base URL for every request, taken from the RATES_SERVICE_URL environment variable when
        /// that variable is set.
        /// </summary>
        readonly string ServiceUrl = System.Environment.GetEnvironmentVariable("RATES_SERVICE_URL") ?? "https://rates-service.example";
        string UpdateLink;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                Xamarin.Essentials.Platform.Init(this, savedInstanceState);
                base.OnCreate(savedInstanceState);

                PreventLinkerFromStrippingCommonLocalizationReferences();

                SetContentView(Resource.Layout.activity_main);

                tBuyRate = FindViewById<TextView>(Resource.Id.tBuyRate);
                tSaleRate = FindViewById<TextView>(Resource.Id.tSaleRate);

                Rate = FindViewById<EditText>(Resource.Id.Rate);
                AmountUsd = FindViewById<EditText>(Resource.Id.AmountUsd);
                AmountTry = FindViewById<EditText>(Resource.Id.AmountTry);

                Refresh = FindViewById<ImageView>(Resource.Id.Refresh);
                updaterates = FindViewById<ImageView>(Resource.Id.updaterates);
                updaterates2 = FindViewById<ImageView>(Resource.Id.updaterates2);
                date1 = FindViewById<TextView>(Resource.Id.date1);
                UpArrow = FindViewById<ImageView>(Resource.Id.UpArrow);
                DownArrow = FindViewById<ImageView>(Resource.Id.DownArrow);

                ADs = FindViewById<TextView>(Resource.Id.txtAds);

                tLastUpdate = FindViewById<TextView>(Resource.Id.LastUpdate);
                listView = FindViewById<ListView>(Resource.Id.listView1);

                // When connected, CheckVersion returns at its first await, so the handlers below
                // are wired before any version or ad response arrives.
                CheckVersion();

                

                date1.Click += Date1_Click;

                t1 = new System.Timers.Timer();
                t1.Interval = 5000;
                t1.Elapsed += T1_Elapsed;
                        
                t2 = new System.Timers.Timer();
                t2.Interval = 5000;
                t2.Elapsed += T2_Elapsed;

                t3 = new System.Timers.Timer();
                // ad3 stays on screen twice as long as the other ads, because t3 waits 10 seconds.
                t3.Interval = 10000;
                t3.Elapsed += T3_Elapsed;

                t4 = new System.Timers.Timer();
                t4.Interval = 5000;
                t4.Elapsed += T4_Elapsed;

                t5 = new System.Timers.Timer();
                t5.Interval = 5000;
                t5.Elapsed += T5_Elapsed;

                t6 = new System.Timers.Timer();
                // The refresh controls stay disabled for 20 seconds after each RefreshRates.
                t6.Interval = 20000;
                t6.Elapsed += T6_Elapsed;


                // Initial fill: when all three fields still read 1, the first sale rate is copied
                // in. With cal still false, setting Rate makes AmountUsd equal 1 divided by the
                // rate. Setting AmountTry to the rate then recomputes AmountUsd as rate / rate =
                // 1, so the fields end as 1 and the sale rate.
                tSaleRate.TextChanged += delegate
                {
                    if (Rate.Text == "1" & AmountTry.Text == "1" & AmountUsd.Text == "1")
                    {
                        Rate.Text = tSaleRate.Text;
                        AmountTry.Text = tSaleRate.Text;
                    }
                };

                tBuyRate.Click += delegate
                {
                    Rate.Text = tBuyRate.Text;
                };

                tSaleRate.Click += delegate
                {
                    Rate.Text = tSaleRate.Text;
                };

                // FocusChange fires both when focus is gained and when it is lost, so any focus
                // change on AmountUsd makes it the source field.
                AmountUsd.FocusChange += delegate
                {
                    cal = true;
                };

                UpArrow.Click += delegate
                {
                    // Text that does not parse leaves Rate unchanged. A successful step raises
                    // Rate.TextChanged, which recomputes the other amount.
                    if (!double.TryParse(Rate.Text, out double tempRate)) return;
                    Rate.Text = (tempRate + 0.01).ToString();
                };


                DownArrow.Click += delegate
                {
                    if (!double.TryParse(Rate.Text, out double tempRate)) return;
                    Rate.Text = (tempRate - 0.01).ToString();
                };

                // A long press steps ten times as far as a click.
                UpArrow.LongClick += delegate
                {
                    if (!double.TryParse(Rate.Text, out double tempRate)) return;
                    Rate.Text = (tempRate + 0.1).ToString();
                };

                DownArrow.LongClick += delegate
                {
                    if (!double.TryParse(Rate.Text, out double tempRate)) return;
                    Rate.Text = (tempRate - 0.1).ToString();
                };
                
                AmountTry.FocusChange += delegate
                {
                    cal = false;
                };

                Rate.FocusChange += delegate
                {
                    cal = false;
                };

                // Acts only while AmountUsd is the source: AmountTry = AmountUsd * Rate rounded to
                // 2 places, so 10 at 32.5 gives 325.00. Writing AmountTry raises its handler,
                // which does nothing while cal is true, so the two fields do not feed each other.
                AmountUsd.TextChanged += delegate 
                {
                    try 
                    {
                        if (cal)
                        {
                            // An emptied field gets 1 back, selected so that the next keystroke
                            // replaces it. This nested write re-raises the handler before the rest
                            // of this call runs.
                            if (AmountUsd.Text == "")
                            {
                                AmountUsd.Text = "1";
                                AmountUsd.SelectAll();
                            }

                            // Text that Convert cannot turn into a number throws, and the catch
                            // below swallows it, leaving AmountTry as it was.
                            decimal tempAmountUsd = Convert.ToDecimal(AmountUsd.Text);

                            decimal tempRateUsd = Convert.ToDecimal(Rate.Text);
                            decimal tempTotal = Math.Round(tempAmountUsd * tempRateUsd, 2);


                            AmountTry.Text = Convert.ToString(tempTotal);
                        
                        }
                    }
                    catch
                    {

                    }

                };



                // Reverse direction: AmountUsd = AmountTry / Rate, so 100 at 32.5 gives 3.0769…
                // and rounds to 3.08. A Rate of 0 throws and is swallowed, so AmountUsd keeps its
                // old value.
                AmountTry.TextChanged += delegate
                {
                    try 
                    {
                        if (!cal)
                        {
                            if (AmountTry.Text == "")
                            {
                                AmountTry.Text = "1";
                                AmountTry.SelectAll();
                            }

                            decimal tempAmountTry = Convert.ToDecimal(AmountTry.Text);

                            decimal tempRateTry = Convert.ToDecimal(Rate.Text);
                            decimal tempTotal = Math.Round(tempAmountTry / tempRateTry, 2);



                            AmountUsd.Text = Convert.ToString(tempTotal);
                        }
                    }
                    catch
                    {

                    }

                };
                
                // A rate change recomputes whichever amount is the target for the current cal
                // value and leaves the source amount as typed.
                Rate.TextChanged += delegate
                {
                    try
                    {
                        if (cal)
                        {
                            if (Rate.Text == "")
                            {
                                Rate.Text = "1";
                                Rate.SelectAll();
                            }

                            decimal tempAmountUsd = Convert.ToDecimal(AmountUsd.Text);

                            decimal tempRateUsd = Convert.ToDecimal(Rate.Text);
                            decimal tempTotal = Math.Round(tempAmountUsd * tempRateUsd, 2);

                            AmountTry.Text = Convert.ToString(tempTotal);

                        }
                        else if (!cal)
                        {
                            if (Rate.Text == "")
                            {
                                Rate.Text = "1";
                                Rate.SelectAll();
                            }

                            decimal tempAmountTry = Convert.ToDecimal(AmountTry.Text);

                            decimal tempRateTry = Convert.ToDecimal(Rate.Text);
                            decimal tempTotal = Math.Round(tempAmountTry / tempRateTry, 2);



                            AmountUsd.Text = Convert.ToString(tempTotal);
                        }        
                    }
                    catch
                    {

                    }

                };

                Refresh.Click += Refresh_Click;

                // All three controls start the same refresh, and RefreshRates disables them until
                // t6 fires.
                updaterates.Click += delegate 
                {
                    RefreshRates();
                };

                updaterates2.Click += delegate
                {
                    RefreshRates();
                };

                tLastUpdate.Click += delegate
                {
                    RefreshRates();
                };
      
            }
            catch (Exception er)
            {
                // Any failure while wiring the screen shows its message with the prefix er1, and
                // the handlers after the failing step stay unwired.
                Toast.MakeText(this, "er1" + er.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// The calendars are built and thrown away; only the references matter, because they keep
        /// these calendar types in the linked app.
        /// </summary>
        static void PreventLinkerFromStrippingCommonLocalizationReferences()
        {
            new GregorianCalendar();
            new PersianCalendar();
            new UmAlQuraCalendar();
            new ThaiBuddhistCalendar();
        }

        /// <summary>
        /// Reads the year, month and day through a GregorianCalendar and formats them with en-US,
        /// so the result is yyyy-MM-dd in the Gregorian calendar whatever the device culture. This
        /// text is also the date segment of the history URL.
        /// </summary>
        public static string GetEnDateString(DateTime tempDate)
        {
            GregorianCalendar gregorianCalendar = new GregorianCalendar();
            int gYear = gregorianCalendar.GetYear(tempDate);
            int gMonth = gregorianCalendar.GetMonth(tempDate);
            int gDay = gregorianCalendar.GetDayOfMonth(tempDate);
            DateTime englishDate = new DateTime(gYear, gMonth, gDay, tempDate.Hour, tempDate.Minute, tempDate.Second, tempDate.Millisecond);
            return englishDate.ToString("yyyy-MM-dd", new CultureInfo("en-US"));
        }

        /// <summary>
        /// Same conversion with hours and minutes added; it is used for the last-update stamp.
        /// </summary>
        public static string GetEnDateStringT(DateTime tempDate)
        {
            GregorianCalendar gregorianCalendar = new GregorianCalendar();
            int gYear = gregorianCalendar.GetYear(tempDate);
            int gMonth = gregorianCalendar.GetMonth(tempDate);
            int gDay = gregorianCalendar.GetDayOfMonth(tempDate);
            DateTime englishDate = new DateTime(gYear, gMonth, gDay, tempDate.Hour, tempDate.Minute, tempDate.Second, tempDate.Millisecond);
            return englishDate.ToString("yyyy-MM-dd HH:mm", new CultureInfo("en-US"));
        }

        /// <summary>
        /// The dialog cannot be dismissed; both buttons close the activity. UpdateLink is filled
        /// asynchronously, so it may still be null if the button is pressed before GetUpdateLink
        /// finishes or after it failed, and then no browser is opened.
        /// </summary>
        void CheckUpdate()
        {
            GetUpdateLink();
            var builder = new Android.Support.V7.App.AlertDialog.Builder(this);
            builder.SetTitle("تحديث");
            builder.SetMessage("يجب تحديث التطبيق");
            builder.SetIcon(Resource.Drawable.IconCIA);
            builder.SetCancelable(false);
            builder.SetPositiveButton("تحديث", async (senderAlert, args) => 
            {
                if (UpdateLink != null)
                    await Browser.OpenAsync(UpdateLink);
                this.Finish();
            });
            builder.SetNegativeButton("خروج", (senderAlert, args) =>
            {
                this.Finish();
            });
            Dialog dialog = builder.Create();
            dialog.Show();
        }
        
        /// <summary>
        /// LoadRates is async void and returns at its first await, so t6 starts at once and the
        /// controls come back after 20 seconds whether or not the rates have arrived. The catch
        /// only sees failures raised before that await.
        /// </summary>
        void RefreshRates()
        {
            try 
            { 
                updaterates.Enabled = false;
                updaterates2.Enabled = false;
                tLastUpdate.Enabled = false;

                LoadRates();
                t6.Start();
            }
            catch
            {
                Toast.MakeText(this, "خطأ في تحديث البيانات", ToastLength.Short).Show();
            }



        }

        [Obsolete]
        void Refresh_Click(object sender, EventArgs e)
        {
            // Kept so that a failed load can put the previous date back.
            datebefore = date1.Text;
            DatePickerFragment frag = DatePickerFragment.NewInstance(delegate (DateTime date)
            {
                date1.Text = GetEnDateString(date);
                // LoadListView builds its URL from date1.Text, so the text must be set first.
                LoadListView();
            });
            frag.Show(FragmentManager, DatePickerFragment.TAG);
            
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Each resume discards any date picked earlier and shows today's history again.
            date1.Text = GetEnDateString(DateTime.Now);
            Load_Start();
        }

        [Obsolete]
        void Date1_Click(object sender, EventArgs e)
        {
            datebefore = date1.Text;
            DatePickerFragment frag = DatePickerFragment.NewInstance(delegate (DateTime date)
            {
                date1.Text = GetEnDateString(date);
                LoadListView();
            });
            frag.Show(FragmentManager, DatePickerFragment.TAG);
        }

        /// <summary>
        /// Sends a GET and parses the body with System.Json on a worker thread. The response is
        /// disposed only after parsing finishes, because the inner await sits inside both using
        /// blocks. Network and parse errors propagate to the callers, which swallow them.
        /// </summary>
        private async Task<JsonValue> GetJson(string url)
        {
            WebRequest request = WebRequest.Create(new Uri(url));
            request.ContentType = "application/json";
            request.Method = "GET";
            using (WebResponse response = await request.GetResponseAsync())
            {
                using (Stream stream = response.GetResponseStream())
                {
                    return await Task.Run(() => JsonValue.Load(stream));
                }
            }
        }

        /// <summary>
        /// System.Timers events fire off the UI thread, so every timer handler applies its view
        /// changes through RunOnUiThread. This one re-enables the refresh controls and stops
        /// itself, so it fires once per refresh.
        /// </summary>
        void T6_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            RunOnUiThread(() =>
            {
                updaterates.Enabled = true;
                updaterates2.Enabled = true;
                tLastUpdate.Enabled = true;
                t6.Stop();
            }); 
        }

        /// <summary>
        /// Last link of the ad chain: it shows ad5 and restarts t1, so the five texts repeat in a
        /// loop.
        /// </summary>
        void T5_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            RunOnUiThread(() =>
            {
                Animation myFadeInAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.fadein);
                ADs.StartAnimation(myFadeInAnimation);
                ADs.Text = ad5;
                t5.Stop();
                t1.Start();
            });
        }
                
        void T4_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            
            RunOnUiThread(() =>
            {
                Animation myFadeInAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.fadein);
                ADs.StartAnimation(myFadeInAnimation);
                ADs.Text = ad4;
                t4.Stop();
                t5.Start();
            });
        }

        void T3_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            RunOnUiThread(() =>
            {
                Animation myFadeInAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.fadein);
                ADs.StartAnimation(myFadeInAnimation);
                ADs.Text = ad3;
                t3.Stop();
                t4.Start();
            });
        }

        void T2_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            
            RunOnUiThread(() =>
            {
                Animation myFadeInAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.fadein);
                ADs.StartAnimation(myFadeInAnimation);
                ADs.Text = ad2;
                t2.Stop();
                t3.Start();
            });
        }

        /// <summary>
        /// First link of the ad chain, started by LoadAds once all five ad texts are read.
        /// </summary>
        void T1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {


            RunOnUiThread(() =>
            {
                Animation myFadeInAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.fadein);
                ADs.StartAnimation(myFadeInAnimation);
                ADs.Text = ad1;
                t1.Stop();
                t2.Start();
            });

        }

        /// <summary>
        /// Both loads are async void and run side by side. When offline, nothing is requested and
        /// no message is shown from here.
        /// </summary>
        void Load_Start()
        {
            try 
            {
                if (CrossConnectivity.Current.IsConnected == true)
                {

                    LoadRates();
                    RefreshListView();
                }
            }
            catch
            {

            }
        }

        async void CheckVersion()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected == true)
                {
                    // The response must be a JSON array whose first object holds an integer
                    // versionID. Anything else throws and is swallowed, so neither the update
                    // dialog nor the ads appear.
                    JsonValue json = await GetJson(ServiceUrl + "/VI");
                    jsonString = json.ToString();
                    jsonArray = JArray.Parse(jsonString);
                    int versionID = (int)jsonArray[0]["versionID"];

                    if (versionID != CVID)
                    {
                        CheckUpdate();
                        return;
                    }
                    else
                    {


                        // Ads load only when the version matches.
                        LoadAds();
                    }
                }
            }
            catch 
            { 
            
            }

        }

        async void GetUpdateLink()
        {
            try
            {
                // The result lands in UpdateLink some time after the dialog is shown; on failure
                // UpdateLink keeps its previous value.
                JsonValue jsonDoc = await GetJson(ServiceUrl + "/LU");
                jsonString = jsonDoc.ToString();
                jsonArray = JArray.Parse(jsonString);
                UpdateLink = jsonArray[0]["updateLink"].ToString();
            }
            catch
            {

            }
        }

        async void LoadRates()
        {
            try 
            {
                if (CrossConnectivity.Current.IsConnected == true)
                {


                    // Reads buyRate and saleRate from the first array element. Setting
                    // tSaleRate.Text can trigger the initial converter fill wired in OnCreate.
                    JsonValue json = await GetJson(ServiceUrl + "/er");
                    jsonString = json.ToString();

                    jsonArray = JArray.Parse(jsonString);
                    tBuyRate.Text = jsonArray[0]["buyRate"].ToString();
                    tSaleRate.Text = jsonArray[0]["saleRate"].ToString();

                    // The stamp is the device's local time when the response arrived, not a time
                    // taken from the service.
                    tLastUpdate.Text = GetEnDateStringT(DateTime.Now);
                    tLastUpdate.SetBackgroundResource(Resource.Drawable.border2);
                    tLastUpdate.SetBackgroundResource(Resource.Drawable.border);

                    // One animation object drives both rate views, so they fade together.
                    Animation myFadeInAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.fadeinq);
                    tBuyRate.StartAnimation(myFadeInAnimation);
                    tSaleRate.StartAnimation(myFadeInAnimation);

                }
                else
                {
                    // This message appears only through RefreshRates, because Load_Start skips
                    // this method when offline.
                    Toast.MakeText(this, "لا يوجد انترنت", ToastLength.Short).Show();
                }
            }
            catch
            {

            }
        }

        async void LoadAds()
        {
            try
            {

                // Needs at least five array elements. With fewer, indexing throws after the
                // earlier ad fields are set, and t1 never starts, so no ad is shown.
                JsonValue jsonDoc = await GetJson(ServiceUrl + "/Ads");
                jsonString = jsonDoc.ToString();
                jsonArray = JArray.Parse(jsonString);

                ad1 = jsonArray[0]["adstxt"].ToString();
                ad2 = jsonArray[1]["adstxt"].ToString();
                ad3 = jsonArray[2]["adstxt"].ToString();
                ad4 = jsonArray[3]["adstxt"].ToString();
                ad5 = jsonArray[4]["adstxt"].ToString();

                t1.Start();
            }
            catch
            {

            }

        }

        async void RefreshListView()
        {
            try
            {

                // The last URL segment is date1's yyyy-MM-dd text.
                JsonValue jsonDoc = await GetJson(ServiceUrl + "/ERA/" + date1.Text);
                jsonString = jsonDoc.ToString();

                // The list is cleared before parsing, so a failed parse leaves it empty or only
                // partly filled.
                list.Clear();

                if (jsonString != null)
                {

                    jsonArray = JArray.Parse(jsonString);
                    for (int i = 0; i < jsonArray.Count; i++)
                    {
                        // Each row keeps rate and lastRate as received and cuts rateTime down to
                        // HH:mm.
                        list.Add(new RatesByDate(jsonArray[i]["rate"].ToString(), jsonArray[i]["lastRate"].ToString(), Convert.ToDateTime(jsonArray[i]["rateTime"]).ToString("HH:mm")));
                    }
                    // Each load assigns a new adapter over the same list.
                    adp = new RatesByDateDa(this, list);
                    listView.Adapter = adp;
                    adp.NotifyDataSetChanged();

                }
            }
            catch
            {
                // A failed parse may have emptied or partly refilled the list that the adapter holds.
                adp?.NotifyDataSetChanged();
                date1.Text = datebefore;
                Toast.MakeText(this, "خطأ في تحميل البيانات", ToastLength.Short).Show();
            }


        }

        [Obsolete]
        async void LoadListView()
        {
            // A modal progress dialog is shown during the request. Stoppd dismisses it on success
            // and again in finally, where the IsShowing check makes the second call do nothing.
            pd = new ProgressDialog(this);
            pd.SetMessage("جاري تحميل البيانات...");
            pd.SetCancelable(false);
            pd.Show();
            try
            {

                JsonValue jsonDoc = await GetJson(ServiceUrl + "/ERA/" + date1.Text);
                jsonString = jsonDoc.ToString();

                list.Clear();

                if (jsonString != null)
                {

                    jsonArray = JArray.Parse(jsonString);
                    for (int i = 0; i < jsonArray.Count; i++)
                    {
                        list.Add(new RatesByDate(jsonArray[i]["rate"].ToString(), jsonArray[i]["lastRate"].ToString(), Convert.ToDateTime(jsonArray[i]["rateTime"]).ToString("HH:mm")));
                    }
                    adp = new RatesByDateDa(this, list);
                    listView.Adapter = adp;
                    adp.NotifyDataSetChanged();

                    Stoppd();


                }
            }
            catch
            {
                // A failed parse may have emptied or partly refilled the list that the adapter holds.
                adp?.NotifyDataSetChanged();
                date1.Text = datebefore;
                Toast.MakeText(this, "خطأ في تحميل البيانات", ToastLength.Short).Show();
            }
            finally
            {
                Stoppd();
            }


        }

        [Obsolete]
        void Stoppd()
        {
            // The guard covers both a dialog never created and one already dismissed.
            if (pd != null && pd.IsShowing)
            {
                pd.Dismiss();
            }
        }
    }

    /// <summary>
    /// Wraps one ad text given at construction.
    /// </summary>
    public class Ads
    {
        public string Ads_txt;
        public Ads(string Ads_txt)
        {
            this.Ads_txt = Ads_txt;
        }
    }

    /// <summary>
    /// One history row. Rate and LastRate are numeric strings that the adapter parses, and RateTime
    /// is already HH:mm.
    /// </summary>
    public class RatesByDate
    {
        public string Rate;
        public string LastRate;
        public string RateTime;


        public RatesByDate(string Rate, string LastRate, string RateTime)
        {
            this.Rate = Rate;
            this.LastRate = LastRate;
            this.RateTime = RateTime;

        }

    }

    /// <summary>
    /// Adapter over the caller's list reference. The activity clears and refills that list, then
    /// calls NotifyDataSetChanged so the rows are redrawn.
    /// </summary>
    public class RatesByDateDa : BaseAdapter<RatesByDate>
    {
        private List<RatesByDate> Rates;
        private Activity context;

        public RatesByDateDa(Activity context, List<RatesByDate> items)
        {
            this.context = context;
            Rates = items;
        }

        public override RatesByDate this[int position]
        {
            get { return Rates[position]; }
        }

        public override int Count
        {
            get { return Rates.Count; }
        }

        /// <summary>
        /// The position doubles as the row id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var rate = Rates[position];
            View view = convertView;
            // Recycled rows are reused; every text, background and icon is set below, so nothing
            // from a previous row remains.
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.row, null);
            }


            view.FindViewById<TextView>(Resource.Id.Rate).Text = rate.Rate;
            view.FindViewById<TextView>(Resource.Id.RateTime).Text = rate.RateTime;
            // Backgrounds alternate: even positions use rowColor1 and odd positions use rowColor2.
            if (position % 2 != 0)
            {
                view.FindViewById<RelativeLayout>(Resource.Id.linearTop).SetBackgroundResource(Resource.Color.rowColor2);
            }
            else
            {
                view.FindViewById<RelativeLayout>(Resource.Id.linearTop).SetBackgroundResource(Resource.Color.rowColor1);
            }
            // The icon compares the earlier rate with this one: lastRate 32.6 and rate 32.5 give
            // arrow2, while equal values get arrow.
            if (Convert.ToDouble(rate.LastRate) > Convert.ToDouble(rate.Rate))
            {
                view.FindViewById<ImageView>(Resource.Id.Up).SetImageResource(Resource.Drawable.arrow2);
            }
            else
            {
                view.FindViewById<ImageView>(Resource.Id.Up).SetImageResource(Resource.Drawable.arrow);
            }

            return view;
        }
    }

}
