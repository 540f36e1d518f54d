/*
 * Keeps the signed-in user and their token as JSON in Xamarin.Essentials SecureStorage under two
 * keys, behind one shared instance. The token is read from storage on each GetToken call. The user
 * is read once, lazily, on the first read of Self, and is cached after that. SetToken stores the
 * token and then the user through RefreshSelf, and ClearToken removes both keys. Every change of
 * Self raises PropertyChanged so that bindings update.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Scope.MLog.Installer.Core.Models;
using Xamarin.Essentials;

namespace Scope.MLog.Api
{
    /// <summary>
    /// The signed-in user and their token, kept in the device's secure storage so that a restart,
    /// online or offline, finds them again.
    /// </summary>
    public class Session : INotifyPropertyChanged
    {
        const string TokenKey = "session|token";
        const string UserKey = "session|user";

        public static Session Instance { get; } = new Session();

        User self;
        /// <summary>
        /// Set once self has been read or assigned, so a stored null user is not read from storage
        /// again.
        /// </summary>
        bool selfLoaded;

        public event PropertyChangedEventHandler PropertyChanged;

        public User Self
        {
            get
            {
                if (!selfLoaded)
                {
                    // Blocks the caller until the asynchronous read ends; a missing or empty entry
                    // yields null.
                    self = Read<User>(UserKey).GetAwaiter().GetResult();
                    selfLoaded = true;
                }
                return self;
            }
            private set
            {
                self = value;
                selfLoaded = true;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Self)));
            }
        }

        public Task<Token> GetToken() => Read<Token>(TokenKey);

        public async Task SetToken(Token token, User user)
        {
            await SecureStorage.SetAsync(TokenKey, JsonConvert.SerializeObject(token));
            await RefreshSelf(user);
        }

        public async Task RefreshSelf(User user)
        {
            await SecureStorage.SetAsync(UserKey, JsonConvert.SerializeObject(user));
            Self = user;
        }

        /// <summary>
        /// Ends the session: token and user are both forgotten.
        /// </summary>
        public void ClearToken()
        {
            SecureStorage.Remove(TokenKey);
            SecureStorage.Remove(UserKey);
            Self = null;
        }

        static async Task<T> Read<T>(string key)
        {
            var json = await SecureStorage.GetAsync(key);
            // An absent or empty entry gives default, which is null for the Token and User
            // classes.
            return string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
