/*
 * A page that works out whether the user has paid or holds an active subscription and, if not,
 * sells a one-time in-app purchase. OnAppearing reads flags cached in the application's persistent
 * Properties dictionary. For unpaid users it fetches the current date from a remote time service
 * and checks it against a cached expiry, falling back to GetSubscriptionDetails, which asks the
 * server and refreshes that cache. OnSubscribeClicked runs the store purchase and hands the token
 * to UpdatePaymentStatusInServer, which marks the user paid, records the purchase on the server
 * and opens the word page. The other handlers push pages or popups.
 */
using ME.APP.Helper;
using ME.APP.Model;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using ME.BusinessAccessLayer;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ME.APP.ViewModels;
using Rg.Plugins.Popup.Extensions;

namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MEHome_InstructionsPage : ContentPage
    {
        
        double actualPrice = 5.99;
        double currencyRate = 1;
        Position savedPosition;
        double offerPrice = 0.0;
        public ObservableCollection<Position> Positions { get; } = new ObservableCollection<Position>();
        ME.APP.Model.WordsModel wrdMdl;
        /// <summary>
        /// Set by OnAppearing and GetSubscriptionDetails to record whether a payment or an
        /// unexpired subscription was found.
        /// </summary>
        private bool StartGame;
        private bool Subscrip = true;
        /// <summary>
        /// Filled only by the time-service request in OnAppearing and keeps DateTime.MinValue until
        /// that request succeeds; GetSubscriptionDetails and UpdatePaymentStatusInServer read
        /// whatever value it holds at that moment.
        /// </summary>
        private DateTime todayDate;
        /// <summary>
        /// Read once when the page is constructed; the dictionary indexer throws on a missing key,
        /// so "Email" must already be stored before this page is created.
        /// </summary>
        string email = Xamarin.Forms.Application.Current.Properties["Email"] as string;
        /// <summary>
        /// The back button is hidden here and OnBackButtonPressed swallows the hardware back key,
        /// so the page is left only through its own buttons.
        /// </summary>
        public MEHome_InstructionsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetBackButtonTitle(this, "");
        }

        protected override void OnAppearing()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    base.OnAppearing();
                    bool isPaid = false;
                    // The flag is stored as the string "true" (see GetSubscriptionDetails and
                    // UpdatePaymentStatusInServer), so Convert.ToBoolean parses it back, and a
                    // null value yields false.
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("IsPaymentCompleted"))
                    {
                        isPaid = Convert.ToBoolean(Xamarin.Forms.Application.Current.Properties["IsPaymentCompleted"] as string);
                    }
                    if (!isPaid)
                    {
                        // The current date comes from a remote service rather than the device
                        // clock, and it is fetched only for unpaid users, because only they go
                        // through expiry checks.
                        using (HttpClient client = new HttpClient())
                        {
                            try
                            {
                                client.BaseAddress = new Uri("http://api.timezonedb.com/v2/get-time-zone");
                                string requestUri = "?key=YOUR_TIMEZONEDB_API_KEY&format=json&by=zone&zone=Asia/Kolkata";
                                // Result blocks the UI thread until the response arrives.
                                HttpResponseMessage response = client.GetAsync(requestUri).Result;
                                string responseJson = response.Content.ReadAsStringAsync().Result;
                                CustomisedDate serverTime = Newtonsoft.Json.JsonConvert.DeserializeObject<CustomisedDate>(responseJson);
                                // The service's formatted field is parsed with Convert.ToDateTime
                                // under the current culture.
                                todayDate = Convert.ToDateTime(serverTime.formatted);
                            }
                            catch (Exception)
                            {
                                // On any failure popups are closed and todayDate keeps its
                                // previous value.
                                PopupNavigation.PopAllAsync();
                            }
                        }
                        
                        // Cached expiry path: with an expiry one day after todayDate the
                        // subscription counts as active; with one day before it the Subscribe
                        // button is shown.
                        if (Xamarin.Forms.Application.Current.Properties.ContainsKey("SubscriptionExpiry"))
                        {
                            string subEnd = Xamarin.Forms.Application.Current.Properties["SubscriptionExpiry"] as string;
                            if (!string.IsNullOrEmpty(subEnd))
                            {
                                // todayDate.Date is midnight, so an expiry falling on the current
                                // day still counts as active.
                                if (Convert.ToDateTime(subEnd) >= todayDate.Date)
                                {
                                   StartGame = true;
                                    // The button is hidden only when a payment id is also cached.
                                    // A missing "MEPaymentID" key throws here and is swallowed by
                                    // the outer catch.
                                    if (!string.IsNullOrEmpty(Xamarin.Forms.Application.Current.Properties["MEPaymentID"] as string))
                                    {
                                        btnSubscribe.IsVisible = false;
                                    }
                                }
                                else
                                {
                                    btnSubscribe.IsVisible = true;
                                    StartGame = false;
                                }
                            }
                            else
                            {
                                // An empty cached expiry is treated like a missing one and is
                                // refreshed from the server.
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
                        // Paid users skip the date fetch and all expiry checks.
                        btnSubscribe.IsVisible = false;
                        StartGame = true;
                    }

                }
                else
                {
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "Ok");
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs as async void, so OnAppearing continues without waiting. The blocking server call
        /// runs on a thread pool thread behind a loading popup, and every exception is caught here.
        /// </summary>
        private async void GetSubscriptionDetails()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    string email = Xamarin.Forms.Application.Current.Properties["Email"] as string;
                    string token = Xamarin.Forms.Application.Current.Properties["Token"] as string;
                    // Reset first, so a failed or empty lookup leaves the game locked.
                    StartGame = false;
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());
                    string resultJson = await Task.Run(() => UserSubscriptionDetails.GetUserSubscriptionDetails(email, token));
                    if (resultJson != null)
                    {
                        ME.APP.Model.UserSubscriptionModel subscription = Newtonsoft.Json.JsonConvert.DeserializeObject<ME.APP.Model.UserSubscriptionModel>(resultJson);
                        // A non-empty Message marks a server response that carries no
                        // subscription; StartGame then stays false.
                        if (string.IsNullOrEmpty(subscription.Message))
                        {
                            if (subscription.EndDate >= todayDate.Date)
                            {
                                StartGame = true;
                                // The payment id is cached even when it is empty. Only a non-empty
                                // id marks the user as paid, which lets OnAppearing skip the
                                // checks next time.
                                Xamarin.Forms.Application.Current.Properties["MEPaymentID"] = subscription.PaymentID;
                                if (!string.IsNullOrEmpty(subscription.PaymentID))
                                {
                                    Xamarin.Forms.Application.Current.Properties["IsPaymentCompleted"] = "true";
                                    btnSubscribe.IsVisible = false;
                                }
                                // Stored with ToString so that OnAppearing can read it back with
                                // Convert.ToDateTime on the next visit.
                                Xamarin.Forms.Application.Current.Properties["SubscriptionExpiry"] = subscription.EndDate.ToString();
                            }
                            else
                            {
                                StartGame = false;
                            }
                        }
                    }
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "OK");
                }
                // Closes the loading popup on both the connected and the offline path; the catch
                // does the same on failure.
                await PopupNavigation.PopAllAsync();
            }
            catch (Exception e)
            {
                await PopupNavigation.PopAllAsync();
            }
        }

        /// <summary>
        /// Purchase flow: connect to billing, buy the product, consume it on Android, then record
        /// the result on the server.
        /// </summary>
        private async void OnSubscribeClicked(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                string productId = "me_prime_1.2.6";
                // Disabled so repeated taps cannot start overlapping purchases; it is re-enabled
                // after billing disconnects or in the outer catch.
                btnSubscribe.IsEnabled = false;
                var billing = Plugin.InAppBilling.CrossInAppBilling.Current;
                try
                {
                    var connected = await billing.ConnectAsync();
                    if (!connected)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Sorry! we are unable to connect your google account", "Ok");
                    }
                    // A new GUID is passed as the purchase payload for each attempt.
                    var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.InAppPurchase, Guid.NewGuid().ToString());
                    if (purchase == null)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Sorry! we are unable to process your payment", "Ok");
                    }
                    else
                    {
                        // On Android the purchase is consumed once its id and token are present,
                        // so the same product can be bought again.
                        if (Device.RuntimePlatform == Device.Android && purchase.ProductId != null && purchase.PurchaseToken != null)
                        {
                            await CrossInAppBilling.Current.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                        }
                        // Not awaited; the method shows its own popups and alerts.
                        UpdatePaymentStatusInServer(purchase.PurchaseToken);
                    }
                
                }
                catch (InAppBillingPurchaseException InAppPurchaseEx)
                {
                    // Errors that no case matches leave ErrorMsg empty, so the alert shows no
                    // text.
                    string ErrorMsg = string.Empty;
                    switch (InAppPurchaseEx.PurchaseError)
                    {

                        case PurchaseError.ProductRequestFailed:
                            ErrorMsg = "Product request failed";
                            break;
                        case PurchaseError.RestoreFailed:
                            ErrorMsg = "Failed in restoring your account, please try again";
                            break;
                        case PurchaseError.DeveloperError:
                            ErrorMsg = "You have cancelled payment";
                            break;
                        case PurchaseError.UserCancelled:
                            ErrorMsg = "You have cancelled payment";
                            break;
                        case PurchaseError.AppStoreUnavailable:
                            ErrorMsg = "Currently the app store seems to be unavailble. Try again later.";
                            break;
                        case PurchaseError.BillingUnavailable:
                            ErrorMsg = "Billing seems to be unavailable, please try again later.";
                            break;
                        case PurchaseError.PaymentInvalid:
                            ErrorMsg = "Payment seems to be invalid, please try again.";
                            break;
                        case PurchaseError.PaymentNotAllowed:
                            ErrorMsg = "Payment does not seem to be enabled/allowed, please try again.";
                            break;
                        case PurchaseError.GeneralError:
                            ErrorMsg = "General Error, please try again";
                            break;
                    }
                    await DisplayAlert("", ErrorMsg, "OK");
                }
                finally
                {
                    // Runs after both success and a purchase error, so the billing connection is
                    // closed before the button comes back.
                    await CrossInAppBilling.Current.DisconnectAsync();

                }
                    btnSubscribe.IsEnabled = true;
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "OK");
                }
            }
            catch (Exception)
            {
                btnSubscribe.IsEnabled = true;

            }
          
        }

        /// <summary>
        /// Local state is written before any server call, so the user counts as paid on this device
        /// even if the server calls later fail.
        /// </summary>
        public async void UpdatePaymentStatusInServer(string purchaseID)
        {
            try
            {
                UserSubscriptionPayment payment = new UserSubscriptionPayment();
                Application.Current.Properties["IsPaymentCompleted"] = "true";
                string Email = Application.Current.Properties["Email"] as string;
                // A hundred years past todayDate keeps any later expiry comparison passing.
                Application.Current.Properties["SubscriptionExpiry"] = todayDate.AddYears(100).ToString();
                Application.Current.Properties["MEPaymentID"] = purchaseID;
                await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());
                // Creates the purchase record; its deserialized UserPurchaseID is then used by the
                // update call.
                var result = await Task.Run(() => UserSubscriptionPaymentBAL.InsertUserSubscriptionDetails(Email, "india"));
                if (result != null)
                {
                    payment = Newtonsoft.Json.JsonConvert.DeserializeObject<UserSubscriptionPayment>(result);
                }
                // If the insert returned null, payment is still the freshly created object, and
                // its default UserPurchaseID is sent.
                var result1 = await Task.Run(() => UserSubscriptionPaymentBAL.UpdateUserSubscriptionDetails(payment.UserPurchaseID, true, purchaseID));
                if (result1 != null)
                {
                    // Success is detected by the word "Successfully" in the server's response
                    // text. The word page is then opened in a new modal NavigationPage.
                    if (result1.Contains("Successfully"))
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "You have successfully unlocked lifetime access", "OK");
                        await PopupNavigation.PopAllAsync();
                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new MEWordPage()));
                    }

                }
                // Reached on every non-throwing path, so the loading popup is closed even when the
                // server reports no success.
                await PopupNavigation.PopAllAsync();
            }
            catch (Exception ex)
            {
                await PopupNavigation.PopAllAsync();
                // Server or parsing failures show the raw exception message to the user.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", ex.Message, "OK");
            }

        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page stays open.
            return true;
        }
        private async void Profile_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new MEUserProfile());
            }
            catch (Exception)
            {
                
            }
            
        }
        private async void AboutUs_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new MEAboutUs());
            }
            catch (Exception)
            {
            }
            
        }
        /// <summary>
        /// Play starts only while online; StartGame is not consulted here.
        /// </summary>
        private async void OnStartGameClicked(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    await Navigation.PushAsync(new MEWordPage());
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "OK");
                }
            }
            catch (Exception)
            {
                
            }
            
        }

        /// <summary>
        /// Unlike the handlers above, these navigation handlers have no try/catch, so a failing
        /// push is not caught here.
        /// </summary>
        private async void TermsAndConditions_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new METermsAndConditions());
        }

        private async void Points_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PointsPage());
        }
        private async void OnInstructionsClicked(object sender, EventArgs e)
        {

            // Instructions open as a popup over this page, not as a pushed page.
            await Navigation.PushPopupAsync(new InstructionsPage());
        }
        private async void Settings_Clicked(object sender, EventArgs e)
        {
            // The global IsHome flag is set before the level popup opens.
            GlobalConstants.IsHome = true;
            await Navigation.PushPopupAsync(new MEGameLevelPage());
        }
        private async void GameShow_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new GameShowPage());
        }
    }
}
