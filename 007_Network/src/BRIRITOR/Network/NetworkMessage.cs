namespace BRIRITOR.Network
{
	/// <summary>
	/// Summary description for NetworkMessage.
	/// </summary>
	public class NetworkMessage
	{
        /// <summary>
        /// Constructor that performe basic setup 
        /// </summary>
		public NetworkMessage()
		{
			
		}

        /// <summary>
        /// Define type of server and client message
        /// </summary>
        public enum LicenseNetworkMessage
        {
            /// <summary>
            /// Sign in license message, 
            /// </summary>
            SIGNIN = 1,
            /// <summary>
            /// The message for reply sign in success
            /// </summary>
            SIGNIN_SUCCESS = 2,
            /// <summary>
            /// The message for reply sign in fail
            /// </summary>
            SIGNIN_FAILED = 3,
            /// <summary>
            /// The message for reply signin fail because exceed the number of licese allow
            /// </summary>
            EXCEED_LIMIT = 4,
            /// <summary>
            /// The message to sent to server for sign out license
            /// </summary>
            SIGNOUT = 5,
            /// <summary>
            /// The message send from server to tell the server that the license has been sign out success
            /// </summary>
            SIGNOUT_SUCCESS = 6, 
            /// <summary>
            /// The message for reply sign in  but encounter invalid message
            /// </summary>
            INVALID_MESSAGE = 7,
            /// <summary>
            ///  The message for notify client server encounter SQL database error
            /// </summary>
            SERVER_ERROR = 8,
            /// <summary>
            /// Demo product (without protection) send this message on starup to get demo message and notice server notice it will 
            /// initiate demo mode
            /// </summary>
            DEMO = 9,
            /// <summary>
            /// Signin success information to client
            /// </summary>
            SIGNIN_INFO = 10,
            /// <summary>
            /// Demo product information for licensing server
            /// </summary>
            DEMO_INFO = 11,
            /// <summary>
            /// Sign in demo product
            /// </summary>
            DEMO_SIGIN = 12,
            /// <summary>
            /// Sign out for demo product
            /// </summary>
            DEMO_SIGNOUT =13,
            /// <summary>
            /// Demo signin failed
            /// </summary>
            DEMO_FAIL =14,
            /// <summary>
            /// Demo signin success
            /// </summary>
            DEMO_SUCCESS =15,
            /// <summary>
            /// Admin request list of user currently accessing the license
            /// </summary>
            LIST_ACCESS =16,
			/// <summary>
			/// The constructor keeps bodies of this type and of 14, 15 and 16 whole, without field
			/// parsing.
			/// </summary>
			LIST_LICENSES = 17,
			/// <summary>
			/// No case handles this type or 19 in the constructor, so their bodies are parsed as
			/// product fields.
			/// </summary>
			SAGECOVER_EXPIRED = 18,
            /// <summary>
            /// SageCover details
            /// </summary>
			SAGECOVER_DETAILS =19,
        }
    }
}
