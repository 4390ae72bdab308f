/*
 * Refers to one cell, by row and column, of the result named by target, and writes itself in the
 * "@target[row, col] name" form that ServerStorage.FromScript reads back.
 */
namespace Weltador.Cloud.Scripting {
	public class StorageResultSetReference : StorageReference {
		protected int mRow;
		public int Row {
			get {
				return mRow;
			}
			set {
				mRow = value;
			}
		}

		protected int mCol;
		public int Col {
			get {
				return mCol;
			}
			set {
				mCol = value;
			}
		}

		public StorageResultSetReference(string name, string target, int row, int col) : base(name, target) {
			mRow = row;
			mCol = col;
		}

		public override string ToScript(bool debugOutput) {
			return "@" + mTarget + "[" + mRow + ", " + mCol + "] " + mName;
		}
	}
}
