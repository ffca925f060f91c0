/*
 * Holds a server account and the identity providers linked to it. Load fills a user from a
 * response dictionary, but only once every required value and every auth-service entry has parsed,
 * and reports whether a primary auth service was marked. IsAuthenticated depends solely on a
 * non-empty session id. IsAnonymous depends on the primary service's type being "guid".
 */
using System.Collections.Generic;

namespace MelriLor.PCubed
{
    public class UserAuthService
    {
        public string Type;
        public string ID;
        public string Token;

        public UserAuthService()
        {
        }

        /// <summary>
        /// Requires the "type" and "id" keys; "token" is optional. Values that are not strings
        /// become null rather than causing a failure. For example, {type:"guid", id:42} returns
        /// true with ID set to null.
        /// </summary>
        public bool LoadFromDictionary(IDictionary<string, object> dataTree)
        {
            object untypedType;
            object untypedId;
            if (!dataTree.TryGetValue("type", out untypedType) || !dataTree.TryGetValue("id", out untypedId))
            {
                return false;
            }

            object untypedToken;
            dataTree.TryGetValue ("token", out untypedToken);

            Type = untypedType as string;
            ID = untypedId as string;
            Token = untypedToken as string;

            return true;
        }
    }

    public class User
    {
        public long PCubedID { get; private set; }
        public string Alias { get; set; }
        public string Name { get; private set; }
        public string SessionID { get; set; }
        public bool HasApp { get; private set; }
        public bool IsAuthenticated { get { return !string.IsNullOrEmpty (SessionID); } }
        public UserAuthService PrimaryAuthService { get; private set; }
        public List<UserAuthService> AllAuthServices { get { return m_authServices; } }
        public bool IsAnonymous { get { return PrimaryAuthService != null && PrimaryAuthService.Type == "guid"; } }
        private List<UserAuthService> m_authServices = new List<UserAuthService>();

        public User()
        {
            PCubedID = 0;
            Alias = string.Empty;
            Name = string.Empty;
            SessionID = string.Empty;
            PrimaryAuthService = null;
            HasApp = false;
        }

        /// <summary>
        /// Builds a local user with a single service, which is also the primary one. It has no id,
        /// name or session yet, so IsAuthenticated is false.
        /// </summary>
        public User(string authService, string authId, string authToken)
            : this()
        {
            m_authServices.Add(new UserAuthService { ID = authId, Type = authService, Token = authToken });
            PrimaryAuthService = m_authServices[0];
        }

        /// <summary>
        /// On any failure before the assignments, the user keeps its previous values. If no entry
        /// has a "primary" key, the result is false, yet the parsed fields are still stored.
        /// </summary>
        public bool Load(IDictionary<string, object> dataTree)
        {
            //Make sure we have the bits we want
            long id;
            string alias, name;
            if (!dataTree.TryGetTypedValue("id", out id) || !dataTree.TryGetTypedValue("name", out name) || !dataTree.TryGetTypedValue("alias", out alias))
            {
                return false;
            }
            bool hasApp;
            dataTree.TryGetTypedValue("hasapp", false, out hasApp);

            //Handle auth services
            IList<object> services = null;
            var authServices = new List<UserAuthService>();
            UserAuthService primaryAuthService = null;
            if (dataTree.TryGetTypedValue("services", out services))
            {
                for (int i = 0; i < services.Count; ++i)
                {
                    // Entries that are not dictionaries are skipped. A dictionary missing "type"
                    // or "id" fails the whole load.
                    IDictionary<string, object> rawAuthService = services[i] as IDictionary<string, object>;
                    if (rawAuthService != null)
                    {
                        var authDataObject = new UserAuthService();
                        if (!authDataObject.LoadFromDictionary(rawAuthService))
                        {
                            return false;
                        }

                        // Only the presence of the key counts, not its value. When several entries
                        // are marked, the last one wins.
                        if (rawAuthService.ContainsKey("primary"))
                        {
                            primaryAuthService = authDataObject;
                        }
                        authServices.Add(authDataObject);
                    }
                }
            }

            Name = name;
            Alias = alias;
            PCubedID = id;
            HasApp = hasApp;
            m_authServices = authServices;
            PrimaryAuthService = primaryAuthService;

            return primaryAuthService != null;
        }

        public bool HasAuthService(string serviceTypeName)
        {
            return m_authServices.Exists(authService => authService.Type == serviceTypeName);
        }
    }
}
