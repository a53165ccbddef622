/*
 * Holds one user's account, name and four permission flags as a ReactiveObject, so each setter
 * raises a change notification only when the stored value actually changes and bound views can
 * refresh. Granting edit also grants view.
 */
using ReactiveUI;

namespace MelveRel.Collaboration.Impl.ViewModels
{
    public class AuthorityDataSource : ReactiveObject
    {
        private string _userAccount;

        /// <summary>
        /// Strings start empty rather than null; the flags are already false by default, so those
        /// four assignments raise no notification.
        /// </summary>
        public AuthorityDataSource()
        {
            UserAccount = string.Empty;
            UserName = string.Empty;
            AuthorityView = false;
            AuthorityEdit = false;
            AuthorityDelete = false;
            AuthorityConfig = false;
        }

        public string UserAccount
        {
            get { return _userAccount; }
            set
            {
                this.RaiseAndSetIfChanged(ref _userAccount, value);
            }
        }

        private string _userName;

        public string UserName
        {
            get { return _userName; }
            set
            {
                this.RaiseAndSetIfChanged(ref _userName, value);
            }
        }

        private bool _authorityView;

        public bool AuthorityView
        {
            get { return _authorityView; }
            set
            {
                this.RaiseAndSetIfChanged(ref _authorityView, value);
            }
        }

        private bool _authorityEdit;

        public bool AuthorityEdit
        {
            get { return _authorityEdit; }
            set {
                this.RaiseAndSetIfChanged(ref _authorityEdit, value);
                // Edit implies view: setting edit to true also turns view on, but setting it to
                // false leaves view as it is, and clearing view later does not clear edit.
                if (value)
                {
                    AuthorityView = value;
                }
            }
        }

        private bool _authorityDelete;

        public bool AuthorityDelete
        {
            get { return _authorityDelete; }
            set
            {
                this.RaiseAndSetIfChanged(ref _authorityDelete, value);
            }
        }

        private bool _authorityConfig;

        public bool AuthorityConfig
        {
            get { return _authorityConfig; }
            set
            {
                this.RaiseAndSetIfChanged(ref _authorityConfig, value);
            }
        }

    }
}
