/*
 * A reference to a named literal inside another target, written as "@target.literal name".
 */
namespace Weltador.Cloud.Scripting
{
	public class StorageParameterReference : StorageReference
	{
		protected string mTargetLiteralName;

		#region Properties

		public string TargetLiteralName
		{
			get { return mTargetLiteralName; }
		}

		#endregion

		public StorageParameterReference(string name, string target, string targetLiteralName)
			: base(name, target)
		{
			mTargetLiteralName = targetLiteralName;
		}


		#region ICloudScript Members

		public override string ToScript(bool debugOutput)
		{
			// For example, target "Call1", literal "Ret" and name "x" give "@Call1.Ret x".
			return "@" + mTarget + "." + mTargetLiteralName + " " + mName;
		}

		#endregion
	}

}
