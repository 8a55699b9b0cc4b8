/*
 * The home screen gates four game pages behind a StartGame flag and sells a one-time in-app
 * purchase that unlocks them. Each time the page appears, OnAppearing sets StartGame in one of
 * three ways. A stored "IsPaymentCompleted" value unlocks at once. Otherwise, today's date from a
 * remote time service is compared with a cached "SubscriptionExpiry". Failing both,
 * GetSubscriptionDetails asks the backend. The image tap handlers read StartGame and either
 * navigate or route to OnSubscribeClicked, which runs the store purchase and passes the token to
 * UpdatePaymentStatusInServer. Subscription state is shared through string keys in
 * Application.Current.Properties, which these methods both read and write.
 */
using Plugin.InAppBilling;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Auth;
using Plugin.InAppBilling.Abstractions;
using ME.APP;
using ME.APP.Helper;
using Newtonsoft.Json;
using ME.APP.Model;
using ME.BusinessAccessLayer;
using System.Resources;
using Plugin.Connectivity;
using ME.APP.ViewModels;
using Plugin.Geolocator;
using System.Collections.ObjectModel;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

namespace ME
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Filled by GetUserLocation, from the last known fix or a fresh reading, before it is
        /// passed to reverse geocoding.
        /// </summary>
        Position savedPosition;
        public ObservableCollection<Position> Positions { get; } = new ObservableCollection<Position>();
        /// <summary>
        /// Field initializers run before the constructor body, so the "Email" key must already
        /// exist in Properties; if it does not, the dictionary indexer throws and the page cannot
        /// be built.
        /// </summary>
        private string email = Application.Current.Properties["Email"] as string;
        private double offerPrice;
        private double actualPrice = 5.99;
        private double currencyRate = 1;

        private WordsModel wrdMdl;

        /// <summary>
        /// Read only by Tap_Tapped; it starts as true, so that handler's subscription check passes
        /// unless something clears it.
        /// </summary>
        private bool Subscrip = true;
        /// <summary>
        /// Defaults to false, so every tap asks the user to subscribe until OnAppearing or
        /// GetSubscriptionDetails unlocks it.
        /// </summary>
        private bool StartGame;

        /// <summary>
        /// Its Date part is the cutoff for every expiry check; if the time request fails, it keeps
        /// its previous value, which is DateTime.MinValue on the first load.
        /// </summary>
        private DateTime todayDate;

        public HomePage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetBackButtonTitle(this, "");
            // Each image gets its own recognizer and its own handler, so each handler always knows
            // which game page it opens.
            TapGestureRecognizer wordTap = new TapGestureRecognizer();
            wordTap.Tapped += WordTap_Tapped;
            imgWord.GestureRecognizers.Add(wordTap);

            TapGestureRecognizer synonymTap = new TapGestureRecognizer();
            synonymTap.Tapped += SynonymTap_Tapped;
            imgSynonym.GestureRecognizers.Add(synonymTap);

            TapGestureRecognizer antonymTap = new TapGestureRecognizer();
            antonymTap.Tapped += AntonymTap_Tapped;
            imgAntonym.GestureRecognizers.Add(antonymTap);

            TapGestureRecognizer proverbTap = new TapGestureRecognizer();
            proverbTap.Tapped += ProverbTap_Tapped;
            imgProverb.GestureRecognizers.Add(proverbTap);
        }

        /// <summary>
        /// All four image handlers follow the same gate: when StartGame is true they push their
        /// page, otherwise they offer the purchase flow with the same sender and arguments.
        /// </summary>
        private async void ProverbTap_Tapped(object sender, EventArgs e)
        {
            if(StartGame)
            {
                await Navigation.PushAsync(new MEProverbPage());
            }
            else
            {
                // DisplayAlert with two buttons returns true only when the first button
                // ("subscribe") is chosen; cancelling does nothing.
                if (await DisplayAlert("", "Please subscribe", "subscribe", "cancel"))
                {
                    OnSubscribeClicked(sender, e);
                }
            }
        }

        private async void AntonymTap_Tapped(object sender, EventArgs e)
        {
            if (StartGame)
            {
                // wrdMdl is passed to the antonym page as it currently stands on this page.
                await Navigation.PushAsync(new MEAntonymPage(wrdMdl));
            }
            else
            {
                if (await DisplayAlert("", "Please subscribe", "subscribe", "cancel"))
                {
                    OnSubscribeClicked(sender, e);
                }
            }
        }

        private async void SynonymTap_Tapped(object sender, EventArgs e)
        {
            if (StartGame)
            {
                await Navigation.PushAsync(new MESynonymPage(wrdMdl));
            }
            else
            {
                if (await DisplayAlert("", "Please subscribe", "subscribe", "cancel"))
                {
                    OnSubscribeClicked(sender, e);
                }
            }
        }

        private async void WordTap_Tapped(object sender, EventArgs e)
        {
            if (StartGame)
            {
                await Navigation.PushAsync(new MEWordPage());
            }
            else
            {
                if (await DisplayAlert("", "Please subscribe", "subscribe", "cancel"))
                {
                    OnSubscribeClicked(sender, e);
                }
            }
        }

        /// <summary>
        /// Chooses a page by testing substrings of the tapped image's source text, so an image
        /// whose source contains "home_synonims" opens MESynonymPage; when Subscrip holds but
        /// StartGame is false, or when no substring matches, the tap does nothing.
        /// </summary>
        private async void Tap_Tapped(object sender, EventArgs e)
        {
            var img = (Image)sender;
            if (!Subscrip)
            {
                await DisplayAlert("", "Please Subscribe for full version", "OK");
            }
            else
            {
                if (StartGame)
                {
                    if (img.Source.ToString().Contains("home_words"))
                    {
                        await Navigation.PushAsync(new MEWordPage());
                    }
                    else if (img.Source.ToString().Contains("home_synonims"))
                    {
                        await Navigation.PushAsync(new MESynonymPage(wrdMdl));
                    }
                    else if (img.Source.ToString().Contains("home_antonyms"))
                    {
                        await Navigation.PushAsync(new MEAntonymPage(wrdMdl));
                    }
                    else if (img.Source.ToString().Contains("home_proverbs"))
                    {
                        await Navigation.PushAsync(new MEProverbPage());
                    }
                }
            }
        }
        /// <summary>
        /// Decides StartGame on every appearance, so returning from another page re-checks the
        /// subscription; any exception is swallowed and leaves StartGame at whatever value was last
        /// assigned.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                bool IsSubscribed = false;
                if (Application.Current.Properties.ContainsKey("IsPaymentCompleted"))
                {
                    // Convert.ToBoolean returns false for a null string, so a missing or
                    // non-string value counts as not subscribed; the stored text "true" yields
                    // true.
                    IsSubscribed = Convert.ToBoolean(Application.Current.Properties["IsPaymentCompleted"] as string);
                }

                if (!IsSubscribed)
                {
                    using (var client = new HttpClient())
                    {
                        try
                        {
                            // Takes today's date from the time service's formatted field rather
                            // than from the device clock; the call blocks until the response
                            // arrives.
                            client.BaseAddress = new Uri("http://api.timezonedb.com/v2/get-time-zone");
                            var requestUri = "?key=YOUR_TIMEZONEDB_API_KEY&format=json&by=zone&zone=Asia/Kolkata";
                            var response = client.GetAsync(requestUri).Result;
                            var responseJson = response.Content.ReadAsStringAsync().Result;
                            CustomisedDate serverTime = JsonConvert.DeserializeObject<CustomisedDate>(responseJson);
                            todayDate = Convert.ToDateTime(serverTime.formatted);
                        }
                        catch (Exception e)
                        {
                            // On any failure, this closes open popups and leaves todayDate
                            // unchanged.
                            PopupNavigation.PopAllAsync();
                        }
                    }

                    if (Application.Current.Properties.ContainsKey("SubscriptionExpiry"))
                    {
                        var expirydate = Application.Current.Properties["SubscriptionExpiry"] as string;

                        if (!string.IsNullOrEmpty(expirydate))
                        {
                            // The test is strictly less than, so an expiry that equals today still
                            // counts as active.
                            if (Convert.ToDateTime(expirydate) < todayDate.Date)
                            {
                                btnSubscribe.IsVisible = true;
                                StartGame = false;
                            }
                            else
                            {
                                StartGame = true;
                                // The indexer throws when "MEPaymentID" was never stored; the
                                // outer catch then ends the method with StartGame already true and
                                // the button left as it was.
                                if (!string.IsNullOrEmpty(Application.Current.Properties["MEPaymentID"] as string))
                                {
                                    btnSubscribe.IsVisible = false;
                                }
                            }
                        }
                        else
                        {
                            // An empty cached expiry is treated like a missing one, so the backend
                            // is asked.
                            GetSubscriptionDetails();
                        }
                }
                else
                {
                    GetSubscriptionDetails();
                }
            }
            else
            {
                    // A completed payment unlocks immediately, with no network call.
                    btnSubscribe.IsVisible = false;
                    StartGame = true;
                }
        }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// This is async void, so OnAppearing does not wait for it. StartGame is cleared first, so
        /// taps made while the request runs prompt for a subscription. A loading popup covers the
        /// request, and PopAllAsync closes it on success, on offline, and on exception paths.
        /// </summary>
        private async void GetSubscriptionDetails()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var Email = Application.Current.Properties["Email"] as string;
                    var Token = Application.Current.Properties["Token"] as string;

                    StartGame = false;
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());
                    // The blocking backend call runs on a thread-pool thread, so the UI thread
                    // stays free while the loading popup is shown.
                    var response = await Task.Run(() => UserSubscriptionDetails.GetUserSubscriptionDetails(Email, Token));
                    if (response != null)
                    {
                        UserSubscriptionModel subscription = JsonConvert.DeserializeObject<UserSubscriptionModel>(response);
                        // A non-empty Message means the backend returned no usable subscription;
                        // nothing is cached and StartGame stays false.
                        if (string.IsNullOrEmpty(subscription.Message))
                        {
                            if (subscription.EndDate < todayDate.Date)
                            {
                                StartGame = false;
                            }
                            else
                            {
                                StartGame = true;
                                // PaymentID is stored even when empty, so OnAppearing's later
                                // lookup of this key finds it and does not throw.
                                Application.Current.Properties["MEPaymentID"] = subscription.PaymentID;
                                if (!string.IsNullOrEmpty(subscription.PaymentID))
                                {
                                    // Only a non-empty PaymentID marks the payment complete;
                                    // without one, the expiry cache alone decides on later
                                    // appearances.
                                    Application.Current.Properties["IsPaymentCompleted"] = "true";
                                    btnSubscribe.IsVisible = false;
                                }
                                // Stored with the current culture's ToString format, which
                                // Convert.ToDateTime in OnAppearing parses back with the same
                                // culture.
                                Application.Current.Properties["SubscriptionExpiry"] = subscription.EndDate.ToString();
                            }
                        }

                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "OK");
                }
                await PopupNavigation.PopAllAsync();
            }
            catch (Exception ex)
            {
                await PopupNavigation.PopAllAsync();
            }
        }


        /// <summary>
        /// The button is disabled while the purchase runs, so repeated taps cannot start a second
        /// purchase. The store connection is always released in the finally block. A purchase error
        /// is shown as an alert, and the button is re-enabled afterwards.
        /// </summary>
        private async void OnSubscribeClicked(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    btnSubscribe.IsEnabled = false;
                    var productId = "me_prime_1.2.6";
                    var billing = CrossInAppBilling.Current;

                    try
                    {
                        var connected = await billing.ConnectAsync();
                        if (!connected)
                        {
                            await Application.Current.MainPage.DisplayAlert("", "Sorry! we are unable to connect your google account", "Ok");
                        }

                        // A fresh GUID is sent as the developer payload for each attempt.
                        var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.InAppPurchase, Guid.NewGuid().ToString(), null);

                        if (purchase == null)
                        {
                            await Application.Current.MainPage.DisplayAlert("", "Sorry! we are unable to process your payment", "Ok");
                        }
                        else
                        {
                            if (Device.RuntimePlatform == Device.Android && purchase.ProductId != null && purchase.PurchaseToken != null)
                            {
                                // On Android, when both the product id and the token are present,
                                // the purchase is consumed through the billing library.
                                await CrossInAppBilling.Current.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                            }                            
                            // This is async void and not awaited, so the button is re-enabled and
                            // the store disconnected before the server update finishes.
                            UpdatePaymentStatusInServer(purchase.PurchaseToken);

                        }
                    }
                    catch (InAppBillingPurchaseException purchaseEx)
                    {
                        // Error kinds not listed in the switch leave the message empty, so the
                        // alert appears with blank text.
                        string message = string.Empty;
                        switch (purchaseEx.PurchaseError)
                        {
                            case PurchaseError.ProductRequestFailed:
                                message = "Product request failed";
                                break;
                            case PurchaseError.RestoreFailed:
                                message = "Failed in restoring your account, please try again";
                                break;
                            case PurchaseError.DeveloperError:
                                message = "You have cancelled payment";
                                break;
                            case PurchaseError.UserCancelled:
                                message = "You have cancelled payment";
                                break;
                            case PurchaseError.AppStoreUnavailable:
                                message = "Currently the app store seems to be unavailble. Try again later.";
                                break;
                            case PurchaseError.BillingUnavailable:
                                message = "Billing seems to be unavailable, please try again later.";
                                break;
                            case PurchaseError.PaymentInvalid:
                                message = "Payment seems to be invalid, please try again.";
                                break;
                            case PurchaseError.PaymentNotAllowed:
                                message = "Payment does not seem to be enabled/allowed, please try again.";
                                break;
                            case PurchaseError.GeneralError:
                                message = "General Error, please try again";
                                break;
                        }
                        await DisplayAlert("", message, "OK");
                    }
                    finally
                    {
                        // Runs whether the purchase succeeded, returned null, or threw, so the
                        // billing connection is always closed.
                        await CrossInAppBilling.Current.DisconnectAsync();
                    }
                    // Reached only when no exception other than InAppBillingPurchaseException
                    // leaves the inner try; any other exception jumps to the outer catch with the
                    // button still disabled.
                    btnSubscribe.IsEnabled = true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "OK");
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Local properties are written before any network call, so the page unlocks on the next
        /// appearance even if both server calls fail. The expiry is set a century after todayDate,
        /// which matches the lifetime-access message. The insert call creates a purchase record,
        /// and the update call marks that record paid with the store token.
        /// </summary>
        public async void UpdatePaymentStatusInServer(string purchaseID)
        {
            try
            {
                UserSubscriptionPayment payment = new UserSubscriptionPayment();
                Application.Current.Properties["IsPaymentCompleted"] = "true";
                var Email = Application.Current.Properties["Email"] as string;
                Application.Current.Properties["SubscriptionExpiry"] = todayDate.AddYears(100).ToString();
                Application.Current.Properties["MEPaymentID"] = purchaseID;

                await App.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());
                var response = await Task.Run(() => UserSubscriptionPaymentBAL.InsertUserSubscriptionDetails(Email, "india"));
                if (response != null)
                {
                    // If the insert returns null, payment stays a new object, and the update below
                    // sends its default UserPurchaseID.
                    payment = JsonConvert.DeserializeObject<UserSubscriptionPayment>(response);
                }

                var response1 = await Task.Run(() => UserSubscriptionPaymentBAL.UpdateUserSubscriptionDetails(payment.UserPurchaseID, true, purchaseID));
                if (response1 != null)
                {
                    // Success is detected by the substring "Successfully" in the update response;
                    // any other text closes the popups without a message.
                    if (response1.Contains("Successfully"))
                    {
                        await Application.Current.MainPage.DisplayAlert("", "You have successfully unlocked lifetime access", "OK");
                        await App.Current.MainPage.Navigation.PopAllPopupAsync();
                        await App.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new MEWordPage()));
                    }
                }

                await App.Current.MainPage.Navigation.PopAllPopupAsync();
            }
            catch (Exception ex)
            {
                // Any exception closes the loading popup and shows the exception text to the user.
                await App.Current.MainPage.Navigation.PopAllPopupAsync();
                await Application.Current.MainPage.DisplayAlert("", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Needs only connectivity and does not check StartGame, so the word page opens here
        /// whether or not the user has subscribed.
        /// </summary>
        private async void OnStartClicked(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    await Navigation.PushModalAsync(new NavigationPage(new MEWordPage()));
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "OK");
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press, and the constructor also hides the
        /// toolbar back button, so this page cannot be left by going back.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        private async void Profile_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new MEUserProfile());
            }
            catch (Exception ex)
            {

            }
        }

        private async void AboutUs_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new MEAboutUs());
            }
            catch (Exception ex)
            {

            }
        }

        private async void TermsAndConditions_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new METermsAndConditions());
        }

        private async void Points_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PointsPage());
        }

        /// <summary>
        /// Opened as a popup on the popup stack, not as a page on the navigation stack.
        /// </summary>
        private async void OnInstructionsClicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new InstructionsPage());
        }

        private async void Settings_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new MEGameLevelPage());
        }

        private async void GameShow_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new GameShowPage());
        }

        /// <summary>
        /// Returns "" when location permission is denied, "IN" when the first address's country
        /// code contains "IN", and "USA" in every other case, including when location is turned off
        /// or an exception occurs.
        /// </summary>
        public async Task<string> GetUserLocation()
        {
            string Country = "USA";
            try
            {
                var locator = CrossGeolocator.Current;
                bool haveLocationPermission = await Utils.CheckPermissions(Plugin.Permissions.Abstractions.Permission.Location);
                if (!haveLocationPermission)
                    return "";
                if (locator.IsGeolocationEnabled)
                {
                    savedPosition = await locator.GetLastKnownLocationAsync();
                    if (savedPosition == null)
                    {
                        // The GPS reading waits up to five seconds for a fix; if none arrives, the
                        // exception falls to the catch and the result is "USA".
                        locator.DesiredAccuracy = 50;

                        savedPosition = await locator.GetPositionAsync(TimeSpan.FromSeconds(5));
                    }
                    var addresses = await locator.GetAddressesForPositionAsync(savedPosition, "YOUR_MAP_API_KEY");
                    if (addresses == null || addresses.Count() == 0)
                    {
                        Country = "USA";
                    }
                    if (addresses != null)
                    {
                        var address = addresses.FirstOrDefault();
                        // A country code of "IN" gives "IN", and "US" gives "USA". With an empty
                        // list, FirstOrDefault returns null, the property access throws, and the
                        // catch returns "USA".
                        Country = address.CountryCode.Contains("IN") ? "IN" : "USA";
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", "Please enable the Location", "OK");
                }
                return Country;
            }
            catch (Exception ex)
            {
                return Country;
            }
        }
    }
}
