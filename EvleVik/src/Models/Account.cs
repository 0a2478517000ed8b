/*
 * Holds the user's profile and login state as one bindable instance, loaded lazily from
 * Xamarin.Essentials preferences on the first read of Instance and written back only when
 * SetToPreferences is called. Setters go through Prism's SetProperty so bound views are notified.
 * Setters of fields that feed the computed admin checks also raise notifications for those checks.
 * The admin and beta-tester properties compare hashes from AppConfig.ComputeHash of FullName and
 * Password against lists held by AppConfig.Instance, each check building on the previous one.
 * Clear resets the instance in place, so existing bindings keep the same object.
 */
using System;

using Newtonsoft.Json;

using Xamarin.Essentials;

using EvleVik.Extensions;
using EvleVik.Models.Dto;
using EvleVik.Models.Enums;
using EvleVik.Services;


namespace EvleVik.Models
{
    public class Account : Prism.Mvvm.BindableBase
    {
        private const bool IS_DEVELOPER_OPTIONS_ENABLED = false;


        #region Singleton

        /// <summary>
        /// Instancja klasy (singletona), inicjalizowana leniwie przy pierwszym wywołaniu
        /// </summary>
        public static Account Instance => Lazy.Value;

        #endregion // Singleton

        /// <summary>
        /// The factory runs once, on the first read of Instance, and the default Lazy mode keeps
        /// concurrent first reads to a single run; later changes to the stored preference are not
        /// re-read into this instance.
        /// </summary>
        private static readonly Lazy<Account> Lazy = new Lazy<Account>(GetFromPreferences);

        private static readonly string DEFAULT_FULLNAME = string.Empty;

        private string _fullName = DEFAULT_FULLNAME;

        private static readonly string DEFAULT_PASSWORD = string.Empty;

        private string _password = DEFAULT_PASSWORD;

        private Gender? _gender;

        private int? _yearOfBirth;

        private bool _skipImpairmentProfile;

        private bool _visualImpairment;

        private bool _physicalImpairment;

        private bool _hearingImpairment;

        private bool _cognitiveImpairment;

        /// <summary>
        /// Defaults to true, so out of the box IsAdministrator depends on the credentials and the
        /// developer options flag.
        /// </summary>
        private bool _isAdminEnabled = true;

        /// <summary>
        /// Defaults to false and Clear forces it back to false, which keeps IsAdministrator and
        /// IsBetaTester false until it is switched on.
        /// </summary>
        private bool _isDeveloperOptionsEnabled;


        /// <summary>
        /// Konstruktor prywatny w celu pozbawienia możliwości wywoływania konstruktora publicznego
        /// </summary>
        private Account() { }


        public virtual string FullName
        {
            get => _fullName;
            set
            {
                // string.Equals here is ordinal and handles null, so assigning null over null
                // counts as unchanged and raises nothing.
                if (string.Equals(_fullName, value)) return;

                // Only on a real change are the four properties computed from the name
                // re-announced, since their getters recompute from FullName on every read.
                if (SetProperty(ref _fullName, value))
                {
                    RaisePropertyChanged(nameof(HasAdminUsername));
                    RaisePropertyChanged(nameof(IsAdminAccount));
                    RaisePropertyChanged(nameof(IsAdministrator));

                    RaisePropertyChanged(nameof(IsBetaTester));
                }
            }
        }

        public virtual string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value)) return;

                // HasAdminUsername is not re-announced because it ignores the password; the other
                // three use both credentials.
                if (SetProperty(ref _password, value))
                {
                    RaisePropertyChanged(nameof(IsAdminAccount));
                    RaisePropertyChanged(nameof(IsAdministrator));

                    RaisePropertyChanged(nameof(IsBetaTester));
                }
            }
        }

        public virtual Gender? Gender
        {
            get => _gender;
            // Gender and YearOfBirth need no extra notifications because no computed property
            // reads them.
            set => SetProperty(ref _gender, value);
        }

        public virtual int? YearOfBirth
        {
            get => _yearOfBirth;
            set => SetProperty(ref _yearOfBirth, value);
        }

        public virtual bool SkipImpairmentProfile
        {
            get => _skipImpairmentProfile;
            set
            {
                if (_skipImpairmentProfile == value) return;

                SetProperty(ref _skipImpairmentProfile, value);
            }
        }

        public virtual bool VisualImpairment
        {
            get => _visualImpairment;
            set
            {
                if (_visualImpairment == value) return;

                SetProperty(ref _visualImpairment, value);
            }
        }

        public virtual bool PhysicalImpairment
        {
            get => _physicalImpairment;
            set
            {
                if (_physicalImpairment == value) return;

                SetProperty(ref _physicalImpairment, value);
            }
        }

        public virtual bool HearingImpairment
        {
            get => _hearingImpairment;
            set
            {
                if (_hearingImpairment == value) return;

                SetProperty(ref _hearingImpairment, value);
            }
        }

        public virtual bool CognitiveImpairment
        {
            get => _cognitiveImpairment;
            set
            {
                if (_cognitiveImpairment == value) return;

                SetProperty(ref _cognitiveImpairment, value);
            }
        }

        public virtual bool IsAdminEnabled
        {
            get => _isAdminEnabled;
            set
            {
                if (_isAdminEnabled == value) return;

                // The SetProperty callback raises IsAdministrator on change, and the following
                // lines raise it again together with IsBetaTester, both of which read this flag.
                SetProperty(ref _isAdminEnabled, value,
                    () => RaisePropertyChanged(nameof(IsAdministrator)));

                RaisePropertyChanged(nameof(IsAdministrator));
                RaisePropertyChanged(nameof(IsBetaTester));
            }
        }

        public virtual bool IsDeveloperOptionsEnabled
        {
            get => _isDeveloperOptionsEnabled;
            set
            {
                if (_isDeveloperOptionsEnabled == value) return;

                // This flag is the third condition of IsAdministrator, so both computed properties
                // are re-announced as in IsAdminEnabled.
                SetProperty(ref _isDeveloperOptionsEnabled, value,
                    () => RaisePropertyChanged(nameof(IsAdministrator)));

                RaisePropertyChanged(nameof(IsAdministrator));
                RaisePropertyChanged(nameof(IsBetaTester));
            }
        }


        /// <summary>
        /// Sprawdza, czy nazwa użytkownika jest na liście adminów.
        /// </summary>
        /// <returns>
        /// Wynik sprawdzenia, czy nazwa użytkownika jest na liście adminów (ale nie sprawdza hasła - do tego służy <see cref="Account.IsAdminAccount"/>).
        /// </returns>
        /// <see cref="AppConfig.AppAdmins"/>
        public virtual bool HasAdminUsername
        {
            get
            {
                if (string.IsNullOrEmpty(FullName)) return false;

                // Only hashes are compared; the name is hashed once and matched against the
                // username half of each admin pair, ignoring the password half.
                var passedUsernameHash = AppConfig.ComputeHash(FullName);

                // Each AppAdmins entry deconstructs into a username hash and a password hash; the
                // first matching username ends the loop with true.
                foreach ((var adminUsernameHash, var _) in AppConfig.Instance.AppAdmins)
                    if (passedUsernameHash.Equals(adminUsernameHash))
                        return true;

                return false;
            }
        }


        /// <summary>
        /// Sprawdza, czy nazwa użytkownika i hasło zgadzają się z listą adminów (czy użytkownik zalogowany ma dane administratora).
        /// </summary>
        /// <returns>
        /// Wynik sprawdzenia, czy nazwa użytkownika i hasło zgadzają się z listą adminów (czy użytkownik zalogowany ma dane administratora).
        /// </returns>
        /// <see cref="AppConfig.AppAdmins"/>
        public virtual bool IsAdminAccount
        {
            get
            {
                if (string.IsNullOrEmpty(FullName)) return false;
                // Both fields must be non-empty, so an empty password never matches even when the
                // name does.
                if (string.IsNullOrEmpty(Password)) return false;

                var passedUsernameHash = AppConfig.ComputeHash(FullName);
                var passedPasswordHash = AppConfig.ComputeHash(Password);

                // Both hashes must match within the same entry. Example: with entries (hA, pA) and
                // (hB, pB), input hashes (hA, pB) return false.
                foreach ((var adminUsernameHash, var adminPasswordHash) in AppConfig.Instance.AppAdmins)
                    if (passedUsernameHash.Equals(adminUsernameHash))
                        if (passedPasswordHash.Equals(adminPasswordHash))
                            return true;

                return false;
            }
        }


        /// <summary>
        /// Sprawdza, czy użytkownik ma status admina w aplikacji.
        /// 
        /// Sprawdza:
        /// - czy uruchomiono aplikację z danymi admina (czy użytkownik zalogowany ma dane administratora),
        /// - czy opcje administratora są aktywne (czy status administratora jest aktywny),
        /// - czy opcje deweloperskie są aktywne (czy focus idzie na testowanie, debugowanie itd.).
        /// </summary>
        /// <returns>
        /// Wynik sprawdzenia, czy użytkownik ma status admina w aplikacji.
        /// </returns>
        /// <see cref="AppConfig.AppAdmins"/>
        public virtual bool IsAdministrator
        {
            // All three must hold. With matching credentials but IsDeveloperOptionsEnabled at its
            // default false, the result is false.
            get => IsAdminAccount && IsAdminEnabled && IsDeveloperOptionsEnabled;
        }

        public virtual bool IsBetaTester
        {
            get
            {
                // Beta-tester status requires administrator status, so any failing IsAdministrator
                // condition also yields false here.
                if (!IsAdministrator) return false;

                var passedUsernameHash = AppConfig.ComputeHash(FullName);

                // Membership is tested on the hash of the name, not on the plain name.
                return AppConfig.Instance.BetaTesters.Contains(passedUsernameHash);
            }
        }


        /// <see cref="IAccountService.Clear"/>
        public virtual Account Clear()
        {
            // A freshly constructed Account carries the field defaults declared above and is
            // handed to CopyPropertiesFrom. The assignments after it set the credentials and
            // developer flag through their setters, raising notifications for the properties
            // computed from them.
            this.CopyPropertiesFrom(new Account());

            FullName = string.Empty;
            Password = string.Empty;
            IsDeveloperOptionsEnabled = false;

            // Clear does not save anything; the reset reaches preferences only if SetToPreferences
            // is called afterwards, e.g. Clear().SetToPreferences().
            return this;
        }


        private static Account GetFromPreferences()
        {
            try
            {
                // The whole object is stored as one JSON string under the key "Account", with an
                // empty string when nothing is stored. A null deserialization result falls back to
                // a new default Account.
                return JsonConvert.DeserializeObject<Account>(Preferences.Get(nameof(Account), string.Empty)) ?? new Account();
            }
            catch (Exception ex)
            {
                // Any failure while reading or parsing is printed to the console and replaced by a
                // default Account, so unreadable stored data does not make the first read of
                // Instance fail.
                Console.WriteLine(ex);
                return new Account();
            }
        }

        /// <see cref="IAccountService.SetToPreferences"/>
        public virtual Account SetToPreferences()
        {
            // Serializes the current public state and overwrites the entry under the same key that
            // GetFromPreferences reads.
            var str = JsonConvert.SerializeObject(this);

            Preferences.Set(nameof(Account), str);

            return this;
        }
    }
}
