using EvleVik.Models;
using Xamarin.Forms;

namespace EvleVik.Views.BaseViews
{
    public class TemplateSelector : DataTemplateSelector
    {
        private DataTemplate _userTemplate;
        private DataTemplate _adminTemplate;

        public virtual DataTemplate UserTemplate
        {
            get => _userTemplate;
            set => _userTemplate = value;
        }

        public virtual DataTemplate AdminTemplate
        {
            get => _adminTemplate;
            set => _adminTemplate = value;
        }

        /// <summary>
        /// The choice depends only on the account's administrator flag and ignores the item, so
        /// every row in a list gets the same template. It returns null when the matching template
        /// was never set.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var userTemplate = Account.Instance.IsAdministrator
                ? AdminTemplate
                : UserTemplate;
            return userTemplate;
        }
    }
}
