/*
 * An SDK exception that carries, along with its message, the ApplicationConnectionState it was
 * constructed with, exposed through State.
 */
namespace Impinj.OctaneSdk
	{
	public class ConnectException : OctaneSdkException
		{
		ApplicationConnectionState stateField;
		public ApplicationConnectionState State
			{
			get { return stateField; }
			set { stateField = value; }
			}

		public ConnectException (
			string message ,
			ApplicationConnectionState state
			) : base ( message )
			{
			State = state;
			}
		}
	}
