/*
 * Drives the administration flow: it lists the travellers whose organization the signed-in user
 * holds the admin permission in, loads a chosen traveller's users, and walks adding, editing,
 * resetting and removing a user through Shell pages. State picked on one page (CurrentTraveler,
 * CurrentUser, UserEmail, the two switches) is read by the commands of the next, so the steps run
 * in page order: AddUser, CheckEmail, SetUser, SaveUser for a new user, and EditUser, RemoveUser,
 * RemoveUserFromTraveler for a removal. Every call to IAdministrationService passes the current
 * access token, and failures go to App.MainApplication.HandleError instead of escaping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using TelteRex.Models.Permissions;
using TelteRex.Models.Users;
using TelteRex.Platform;
using TelteRex.Services.Administration;
using TelteRex.Views.Administration;
using Xamarin.Forms;
using AppContext = TelteRex.Platform.AppContext;

namespace TelteRex.ViewModels
{
    /// <summary>
    /// The administration pages: the travellers the signed-in user administers, their users, and
    /// adding, editing and removing a user and their permissions. One instance is shared by all the
    /// admin pages, so each page shows what the one before it chose.
    /// </summary>
    public class AdminTravelersViewModel : BaseViewModel
    {
        // Names of the permissions that the add-user page offers, as the server names them.
        private const string SeeTripsPermission = "Se resor";
        private const string BookingPermission = "Av/Påboka";
        private const string AdminPermission = "Administrera";
        private const double UserRowHeight = 60;

        private readonly IAdministrationService _administrationService;

        private TravelerViewModel _currentTraveler;
        private UserViewModel _currentUser;
        /// <summary>
        /// The signed-in user: built from token claims, replaced by the saved copy after editing on
        /// "Min sida", and shown when the server has no record of them or the lookup fails.
        /// </summary>
        private UserViewModel _loggedInUser;
        private string _userEmail;
        private string _permissions;
        private string _removeUserText;
        private string _travelerUserText;
        private double _listHeight;
        private string _switchScale;
        private bool _isBookingChecked;
        private bool _isAdminChecked;

        public AdminTravelersViewModel()
        {
            // Taken from Startup's service provider at construction, so Startup must have built
            // that provider before the first admin page creates this view model.
            _administrationService = Startup.ServiceProvider.GetService<IAdministrationService>();

            // ".." pops one page off the Shell navigation stack.
            GoBackCommand = new Command(async () => await Shell.Current.GoToAsync(".."));
            AddUserCommand = new Command(async () => await AddUser());
            CheckEmailCommand = new Command(async () => await CheckEmail());
            SetUserCommand = new Command(async () => await SetUser());
            SaveUserCommand = new Command(async () => await SaveUser());
            // Tapping a row and the edit button both open the edit page for that user.
            UserSelectedCommand = new Command<UserViewModel>(async user => await EditUser(user));
            EditUserCommand = new Command<UserViewModel>(async user => await EditUser(user));
            // Both saves share SaveEditedUser; the admin edit page goes back one page, while the
            // null route keeps the signed-in user's own page open and shows a confirmation
            // instead.
            EditUserSaveCommand = new Command(async () => await SaveEditedUser(CurrentUser, ".."));
            EditLoggedInUserSaveCommand = new Command(async () => await SaveEditedUser(CurrentUser, null));
            ResetUserPhoneCommand = new Command(async () => await ResetUserPhone());
            RemoveUserCommand = new Command(async () => await RemoveUser());
            RemoveUserFromTravelerCommand = new Command(async () => await RemoveUserFromTraveler());

            // Android switches are enlarged, as on the trip details page.
            SwitchScale = Device.RuntimePlatform == Device.iOS ? "1.0" : "1.8";
        }

        public ObservableCollection<TravelerViewModel> Travelers { get; } = new ObservableCollection<TravelerViewModel>();
        public ObservableCollection<UserViewModel> Users { get; } = new ObservableCollection<UserViewModel>();

        public ICommand GoBackCommand { get; }
        public ICommand AddUserCommand { get; }
        public ICommand CheckEmailCommand { get; }
        public ICommand SetUserCommand { get; }
        public ICommand SaveUserCommand { get; }
        public ICommand UserSelectedCommand { get; }
        public ICommand EditUserCommand { get; }
        public ICommand EditUserSaveCommand { get; }
        public ICommand EditLoggedInUserSaveCommand { get; }
        public ICommand ResetUserPhoneCommand { get; }
        public ICommand RemoveUserCommand { get; }
        public ICommand RemoveUserFromTravelerCommand { get; }

        /// <summary>
        /// Choosing a traveller in the list opens its users. The list clears its selection after a
        /// tap, which sets this to null; the chosen traveller is kept.
        /// </summary>
        public TravelerViewModel CurrentTraveler
        {
            get => _currentTraveler;
            set
            {
                if (value == null)
                    return;

                SetProperty(ref _currentTraveler, value);
                // Not awaited, as a setter cannot be async; it runs after the value is stored, so
                // the users page reads the new traveller. Choosing the same traveller again leaves
                // the value unchanged but still opens the page.
                Shell.Current.GoToAsync(nameof(AdminTravelerUsersPage));
            }
        }

        public UserViewModel CurrentUser
        {
            get => _currentUser;
            set => SetProperty(ref _currentUser, value);
        }

        public string UserEmail
        {
            get => _userEmail;
            set => SetProperty(ref _userEmail, value);
        }

        public string Permissions
        {
            get => _permissions;
            set => SetProperty(ref _permissions, value);
        }

        public string RemoveUserText
        {
            get => _removeUserText;
            set => SetProperty(ref _removeUserText, value);
        }

        public string TravelerUserText
        {
            get => _travelerUserText;
            set => SetProperty(ref _travelerUserText, value);
        }

        public double ListHeight
        {
            get => _listHeight;
            set => SetProperty(ref _listHeight, value);
        }

        public string SwitchScale
        {
            get => _switchScale;
            set => SetProperty(ref _switchScale, value);
        }

        public bool IsBookingChecked
        {
            get => _isBookingChecked;
            set => SetProperty(ref _isBookingChecked, value);
        }

        public bool IsAdminChecked
        {
            get => _isAdminChecked;
            set => SetProperty(ref _isAdminChecked, value);
        }

        /// <summary>
        /// Read anew on each use, so every request carries the token the trips view model holds at
        /// that moment.
        /// </summary>
        private static string Token => AppContext.Instance.MyGlobalTripsViewModel.CurrentAccessToken;

        /// <summary>
        /// Lists the signed-in user's travellers whose organization the user administers.
        /// </summary>
        public async void OnAppearing()
        {
            // OnAppearing is async void, so no caller can await it or catch from it; each failure
            // is handled below.
            try
            {
                var permissions = await _administrationService.getPermissionsAsync(Token);
                // The admin permission's id is found by its name; with no such permission the -1
                // below stands in its place in the match.
                var adminId = permissions?.FirstOrDefault(p => p.name == AdminPermission)?.id;
                var userPermissions = await _administrationService.GetPermissionOrganizationAsync(Token);
                // Keeps the organizations whose permission ids hold the admin id: with
                // Administrera as id 3, organizations 10 with [1, 3] and 11 with [1] give [10]. A
                // null answer gives an empty list.
                var adminOrganizations = userPermissions?.organizations
                    .Where(o => o.permissionIds.Contains(adminId ?? -1))
                    .Select(o => o.OrganizationId)
                    .ToList() ?? new List<int>();

                // Cleared before refilling so each appearance does not add the travellers again; a
                // failure before this point leaves the previous list, one after it leaves those
                // added so far.
                Travelers.Clear();
                foreach (var traveler in AppContext.Instance.MyGlobalTripsViewModel.AllTravelers ?? new List<Models.Travelers.Traveler>())
                {
                    if (adminOrganizations.Contains(traveler.travelerOrganizationId))
                    {
                        Travelers.Add(new TravelerViewModel(traveler));
                    }
                }
            }
            catch (Exception ex)
            {
                await App.MainApplication.HandleError(ex);
            }
        }

        /// <summary>
        /// Loads the users who may see the chosen traveller's trips.
        /// </summary>
        public async Task SetUsers()
        {
            try
            {
                // CurrentTraveler must already be set; the heading is written before the fetch, so
                // it shows even if the load fails.
                TravelerUserText = "Användare som kan se resor för " + CurrentTraveler.FriendlyName;
                var organization = await _administrationService.GetOrganizationAsync(Token, CurrentTraveler.TravelerOrganizationId);

                // Cleared only once the fetch returns, so the old users stay visible while loading
                // and after a failure.
                Users.Clear();
                // A null organization or user list gives an empty list and a ListHeight of 0.
                foreach (var user in organization?.users ?? new List<User>())
                {
                    Users.Add(new UserViewModel(user));
                }
                // Sizes the list to its rows: 3 users give 3 × 60 = 180.
                ListHeight = Users.Count * UserRowHeight;
            }
            catch (Exception ex)
            {
                await App.MainApplication.HandleError(ex);
            }
        }

        public void SetLoggedInUserFromClaims(Dictionary<string, string> claims)
        {
            // A missing claim leaves its field null, as TryGetValue gives the default value; a
            // null dictionary throws.
            claims.TryGetValue("name", out var name);
            claims.TryGetValue("email", out var email);
            claims.TryGetValue("oid", out var objectIdentifier);
            _loggedInUser = new UserViewModel
            {
                DisplayName = name,
                SignInEmail = email,
                ObjectIdentifier = objectIdentifier
            };
        }

        /// <summary>
        /// Shows the signed-in user on "Min sida", as the server knows them when it does.
        /// </summary>
        public async Task SetLoggedInUserAsCurrentUser()
        {
            try
            {
                // Looked up by the e-mail from the claims, or by the one saved on "Min sida" after
                // an edit.
                var user = await _administrationService.GetUserAsync(Token, _loggedInUser?.SignInEmail);
                CurrentUser = user != null ? new UserViewModel(user) : _loggedInUser;
            }
            catch (Exception ex)
            {
                // Set before reporting, so the page still shows the claims-based user.
                CurrentUser = _loggedInUser;
                await App.MainApplication.HandleError(ex);
            }
        }

        private async Task AddUser()
        {
            // Clears what an earlier add left behind, so the e-mail page and both switches start
            // empty.
            UserEmail = null;
            CurrentUser = new UserViewModel();
            IsBookingChecked = false;
            IsAdminChecked = false;
            await Shell.Current.GoToAsync(nameof(AdminTravelerEmailPage));
        }

        /// <summary>
        /// A user the server already knows by this e-mail comes along; else a new user starts.
        /// </summary>
        private async Task CheckEmail()
        {
            try
            {
                var user = await _administrationService.GetUserAsync(Token, UserEmail);
                // An unknown e-mail starts a new user that carries the typed address.
                CurrentUser = user != null ? new UserViewModel(user) : new UserViewModel { SignInEmail = UserEmail };
                await Shell.Current.GoToAsync(nameof(AdminSetUserPage));
            }
            catch (Exception ex)
            {
                await App.MainApplication.HandleError(ex);
            }
        }

        private async Task SetUser()
        {
            // Shown on the confirmation page: booking on and admin off give "Se resor, Av/Påboka".
            Permissions = string.Join(", ", ChosenPermissions());
            await Shell.Current.GoToAsync(nameof(AdminControlUserPage));
        }

        /// <summary>
        /// Creates the user, or links the known one, with the chosen permissions in the traveller's
        /// organization, then returns to the traveller's users.
        /// </summary>
        private async Task SaveUser()
        {
            try
            {
                // Fetched again to map the chosen names to the server's ids; a chosen name the
                // server doesn't list is dropped.
                var permissions = await _administrationService.getPermissionsAsync(Token);
                var chosen = ChosenPermissions();
                var payload = new PermissionPayloadSend
                {
                    OrganizationId = CurrentTraveler.TravelerOrganizationId,
                    permissionIds = permissions.Where(p => chosen.Contains(p.name)).Select(p => p.id).ToList()
                };

                await _administrationService.AddUserAsync(Token, new UserPayloadAdd(CurrentUser), payload);
                // Pops the confirmation, set-user and e-mail pages, back to the traveller's users.
                await Shell.Current.GoToAsync("../../..");
            }
            catch (Exception ex)
            {
                await App.MainApplication.HandleError(ex);
            }
        }

        private List<string> ChosenPermissions()
        {
            // Seeing trips is always included; the two switches add to it in this order.
            var chosen = new List<string> { SeeTripsPermission };
            if (IsBookingChecked)
                chosen.Add(BookingPermission);
            if (IsAdminChecked)
                chosen.Add(AdminPermission);
            return chosen;
        }

        private async Task EditUser(UserViewModel user)
        {
            CurrentUser = user;
            await Shell.Current.GoToAsync(nameof(AdminEditUserPage));
        }

        /// <summary>
        /// Saves the user's name and e-mail; backRoute null (the signed-in user on "Min sida") stays
        /// on the page and says so, and the saved e-mail is the one looked up next time.
        /// </summary>
        private async Task SaveEditedUser(UserViewModel user, string backRoute)
        {
            try
            {
                // Navigation or the alert only follows a successful update.
                await _administrationService.UpdateUserAsync(Token, new UserPayloadAdd(user));
                if (backRoute != null)
                {
                    await Shell.Current.GoToAsync(backRoute);
                }
                else
                {
                    // Keeping the saved user means the next SetLoggedInUserAsCurrentUser looks
                    // them up by the edited e-mail.
                    _loggedInUser = user;
                    await Application.Current.MainPage.DisplayAlert("Info", "sparat", "ok");
                }
            }
            catch (Exception ex)
            {
                await App.MainApplication.HandleError(ex);
            }
        }

        private async Task ResetUserPhone()
        {
            try
            {
                var result = await _administrationService.ResetUserPhoneAsync(Token, CurrentUser.Id);
                // Only the exact reply "ok" counts as success.
                var message = result == "ok" ? "Telefonnumret är nollställt" : "Telefonnumret kunde inte nollställas";
                await Application.Current.MainPage.DisplayAlert("Info", message, "ok");
            }
            catch (Exception ex)
            {
                await App.MainApplication.HandleError(ex);
            }
        }

        private async Task RemoveUser()
        {
            // The question is set before opening the confirmation page, whose command runs
            // RemoveUserFromTraveler.
            RemoveUserText = "Vill du ta bort " + CurrentUser.DisplayName + " från " + CurrentTraveler.FriendlyName + "?";
            await Shell.Current.GoToAsync(nameof(AdminRemoveUserPage));
        }

        /// <summary>
        /// Removes the user from the traveller's organization and returns to its users.
        /// </summary>
        private async Task RemoveUserFromTraveler()
        {
            try
            {
                var result = await _administrationService.RemoveUserAsync(Token, CurrentUser.Id, CurrentTraveler.TravelerOrganizationId);
                // Any reply but "ok" is reported, and the page stays open.
                if (result != "ok")
                {
                    await App.MainApplication.HandleError(new Exception(result), "Användaren kunde inte tas bort");
                    return;
                }
                // Pops the confirmation and edit pages, back to the traveller's users.
                await Shell.Current.GoToAsync("../..");
            }
            catch (Exception ex)
            {
                await App.MainApplication.HandleError(ex);
            }
        }
    }
}
