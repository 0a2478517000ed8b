using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Essentials;

namespace SH.Shared
{
    public class AppInformation : INotifyPropertyChanged
    {
        /// <summary>
        /// No store link is set by default; consumers need to handle an empty value.
        /// </summary>
        string appStoreUrl = string.Empty;
        string aboutUs = "PELVONO main focus- developing an accessible technological solutions for People with Disabilities." + Environment.NewLine + "By Implementing our inclusive PELVONO solutions at your venues, you ensure safe, convenient, and independent access for all your customers at the press of a button";
        string pelvoNoUrl = "www.pelvono.example";
        string pelvoNoEmail = "info@pelvono.example";
        string pelvoNoPhone = string.Empty;
        string shareApplicationText = "Check out PelvoNo. Get it for free at https://www.pelvono.example/";
        /// <summary>
        /// The {ADDRESS} and {LOCATION} placeholders are kept literally here; whatever shares the
        /// text must fill them in.
        /// </summary>
        string shareDeviceText = "I found  PelvoNo® device at {ADDRESS} - I am here {LOCATION}.";

        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual string AppStoreUrl
        {
            get => appStoreUrl;
            set
            {
                // Ordinal comparison; a null assigned over a non-null value still counts as a
                // change.
                if (string.Equals(appStoreUrl, value)) return;
                appStoreUrl = value;
                OnPropertyChanged(nameof(AppStoreUrl));
            }
        }

        public virtual string AboutUs
        {
            get => aboutUs;
            set
            {
                if (string.Equals(aboutUs, value)) return;
                aboutUs = value;
                // AboutUsLines is computed from AboutUs, so it is raised before AboutUs itself to
                // refresh bound line lists.
                OnPropertyChanged(nameof(AboutUsLines));
                OnPropertyChanged(nameof(AboutUs));
            }
        }
        /// <summary>
        /// Split on Environment.NewLine only, so text with other line endings comes back as a
        /// single line; a new list is built on each read.
        /// </summary>
        public virtual List<string> AboutUsLines => AboutUs.Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToList();

        public virtual string PelvoNoUrl
        {
            get => pelvoNoUrl;
            set
            {
                if (string.Equals(pelvoNoUrl, value)) return;
                pelvoNoUrl = value;
                OnPropertyChanged(nameof(PelvoNoUrl));
            }
        }

        public virtual string PelvoNoEmail
        {
            get => pelvoNoEmail;
            set
            {
                if (string.Equals(pelvoNoEmail, value)) return;
                pelvoNoEmail = value;
                OnPropertyChanged(nameof(PelvoNoEmail));
            }
        }

        public virtual string PelvoNoPhone
        {
            get => pelvoNoPhone;
            set
            {
                if (string.Equals(pelvoNoPhone, value)) return;
                pelvoNoPhone = value;
                OnPropertyChanged(nameof(PelvoNoPhone));
            }
        }

        public virtual string ShareApplicationText
        {
            get => shareApplicationText;
            set
            {
                if (string.Equals(shareApplicationText, value)) return;
                shareApplicationText = value;
                OnPropertyChanged(nameof(ShareApplicationText));
            }
        }

        public virtual string ShareDeviceText
        {
            get => shareDeviceText;
            set
            {
                if (string.Equals(shareDeviceText, value)) return;
                shareDeviceText = value;
                OnPropertyChanged(nameof(ShareDeviceText));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
