/*
 * Exchanges the signed-in user's session for Cognito credentials. LoginToCognito sends /aws/login
 * for the current user through the request manager received in Start and returns an operation.
 * OnLoginFinished completes that operation with the parsed details, or with null on failure. The
 * optional callback then runs with the same details and the request status.
 */
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
    public class AWSServicesService : OnlineService
    {
        public class CognitoAuthDetails
        {

            public string IdentityID { get ; private set; }
            public string Token { get; private set; }
            public string RoleARN { get; private set; }

            /// <summary>
            /// Returns details only when aws_creds holds IdentityId and Token and the top level
            /// holds aws_role_arn. Any missing or mistyped field gives null.
            /// </summary>
            public static CognitoAuthDetails CreateFromDataTree(IDictionary<string, object> dataTree)
            {
                IDictionary<string, object> awsCreds;
                string identityId;
                string token;
                string awsRole;

                if (dataTree.TryGetTypedValue ("aws_creds", out awsCreds) 
                    && awsCreds.TryGetTypedValue("IdentityId", out identityId) 
                    && awsCreds.TryGetTypedValue("Token", out token) 
                    && dataTree.TryGetTypedValue("aws_role_arn", out awsRole))
                {
                    return new CognitoAuthDetails() { IdentityID = identityId, Token = token, RoleARN = awsRole };
                }

                return null;
            }

            public override string ToString()
            {
                return string.Format("[CognitoAuthDetails: IdentityID={0}, Token={1}, RoleARN={2}]", IdentityID, Token, RoleARN);
            }
        }

        private UserService m_userService;

        /// <summary>
        /// UserService is looked up here, so it must already be in the manager's service list when
        /// this Start runs.
        /// </summary>
        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start (requestManager, serviceManager);

            m_userService = serviceManager.GetService<UserService>();
        }

        /// <summary>
        /// Returns null without sending anything when there is no authenticated user, so callers
        /// must null-check. The callback is not invoked in that case.
        /// </summary>
        public AsyncPCubedOperation<CognitoAuthDetails> LoginToCognito(System.Action<CognitoAuthDetails, RequestStatus> onLoggedIn = null)
        {
            //Can't send, user not ready etc!
            if (m_userService == null || !m_userService.IsCurrentUserAuthenticated)
            {
                return null;
            }

            Request loginRequest = new Request ("/aws/login", m_userService.CurrentUser);
            var opToReturn = new AsyncPCubedOperation<CognitoAuthDetails>(loginRequest);

            // The closure ties the response to this operation and callback, because a Request
            // holds a single completion callback.
            System.Action<Request> callback = (r) => {
                OnLoginFinished(r, opToReturn, onLoggedIn);
            };
            loginRequest.SetCompleteCallback(callback);

            m_requestManager.SendRequest(loginRequest);

            return opToReturn;
        }

        private void OnLoginFinished(Request request, AsyncPCubedOperation<CognitoAuthDetails> op, System.Action<CognitoAuthDetails, RequestStatus> onLoggedIn)
        {
                CognitoAuthDetails newDetails = null;
                // A successful request with incomplete data still completes the operation, with
                // null details.
                if (request.IsSuccessful)
                {
                    newDetails = CognitoAuthDetails.CreateFromDataTree (request.ResponseData);
                }
            
                op.Complete (newDetails);

                if (onLoggedIn != null)
                {
                    onLoggedIn (newDetails, request.Status);
                }
        }
    }
}
