/*
 * A named reference to a target, written as "@name:target".
 */
namespace Weltador.Cloud.Scripting
{
	public class StorageReference : StorageBase
	{
		protected string mTarget;
		protected string mName;

		#region Properties

		public string Target
		{
			get { return mTarget; }
		}

		public string Name
		{
			get { return mName; }
		}

		#endregion

		public StorageReference(string name, string target)
		{
			mName = name;
			mTarget = target;
		}

		public override string ToScript(bool debugOutput)
		{
			// For example, name "p" and target "Call1" give "@p:Call1". StorageParameterReference
			// writes the target first instead.
			return "@" + mName + ":" + mTarget;
		}

	}
}
