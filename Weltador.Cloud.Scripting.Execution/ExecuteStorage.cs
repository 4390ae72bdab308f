using System;
using System.Linq;
using Weltador.Cloud.Scripting;
using Weltador.Fnd.Data;
using Weltador.Fnd.AccessProvider.PLSQL;
using System.Collections.Generic;

namespace Weltador.Cloud.Scripting.Execution
{
    /// <summary>
    /// Defines a scriptable representation of an argument, return value or table value in or from the server 
    /// with methods to resolve the actual value during execution.
    /// A value may either be a litereal or a reference to a variable in a parameter list or even a result set
    /// from another method (or the same method). "Linked" parameters currently only work for parameters within
    /// the same scripting file.
    /// <para>
    /// If a parameter is defined by a literal no additional variables need to be set to decribe the parameter.
    /// </para>
    /// <para>
    /// If a parameter is defined by a reference to a variable on the server then the variable must be defined by
    /// setting the Literal property to a valid Oracle literal value, hence a string value must be single–quoted where as
    /// a numeric value may not be, a date must be in a valid Oracle date representation of some kind, etc.
    /// The Literal must also be accompanied by the LiteralName attribute.
    /// </para>
    /// <para>
    /// If the parameter is defined by a reference to the result set of a method (most likely to be executed through
    /// a select) then the Literal and LiteralName attributes must instead be defined by the ResultRow and ResultColumn
    /// attributes which point the correct literal and name.
    /// </para>
    /// </summary>
    public class ExecuteStorage : ExecuteBase
    {
        protected ServerStorage mStorage;

        public ServerStorage ServerStorage { get { return mStorage; } }

        /// <summary>
        /// A storage never has children, so it has no executor list.
        /// </summary>
        public ExecuteStorage(ServerStorage call)
            : base(false, call)
        {
            mStorage = call;
        }

        protected override void Execute(ExecutionContext ec)
        {
            // Does not make sense to call this method since ServerStorage is not a real execution step.
        }

        private object GetValue(ExecutionContext ec)
        {
            // Check for type specific literals NULLs and BLOBs
            object val = null;
            // Storage kinds other than the three handled here yield null, and AddBindVariable adds
            // no bind variable for null.
            if (mStorage.Storage is StorageLiteral)
            {
                StorageLiteral sct = mStorage.Storage as StorageLiteral;
                // Same value as Lex.TOK_PLSQL_BLOB.
                int blob = -21;
                if (sct.TypeToken == blob)
                {
                    // A null BLOB literal is replaced by the EmptyBlob marker so that it can still
                    // be bound as a binary variable.
                    val = sct.Value ?? StorageBase.EmptyBlob;
                }
                else
                {
                    val = sct.Value;
                }
            }
            else if (mStorage.Storage is StorageParameterReference)
            {
                StorageParameterReference snref = mStorage.Storage as StorageParameterReference;
                StorageNamedLiteral sl = Dereference(ec, snref);
                val = sl.Value;
            }
            else if (mStorage.Storage is StorageResultSetReference)
            {
                StorageResultSetReference srsref = mStorage.Storage as StorageResultSetReference;
                StorageNamedLiteral sl = Dereference(ec, srsref);
                val = sl.Value;
            }
            return val;
        }

        private void AddBindVariable
            (string name, object value, FndPLSQLCommand cmd, FndBindVariableDirection direction)
        {
            // The bind type follows the runtime type of the value. A null value, or any type not
            // listed here, adds no bind variable at all.
            if (value is double)
            {
                double d = (double)value;
                // NaN stands for a number without a value, so the variable is bound with an empty
                // number attribute.
                if (Double.IsNaN(d))
                    cmd.BindVariables.Add
                        (new FndBindVariable(direction, name, new FndNumberAttribute()));
                else
                    cmd.BindVariables.AddFndNumberVariable(name, (double)value, direction);
            }
            else if (value is int)
            {
                cmd.BindVariables.AddFndNumberVariable(name, (int)value, direction);
            }
            else if (value is string)
            {
                cmd.BindVariables.AddFndTextVariable(name, (string)value, direction);
            }
            else if (value is DateTime)
            {
                DateTime dt = (DateTime)value;
                // DateTime.MinValue likewise binds an empty timestamp.
                if (dt == DateTime.MinValue)
                    cmd.BindVariables.Add
                        (new FndBindVariable(direction, name, new FndTimeStampAttribute()));
                else
                    cmd.BindVariables.AddFndTimeStampVariable(name, (DateTime)value, direction);
            }
            else if (value is byte[])
            {
                // A one-byte array equal to EmptyBlob[0] is the null-BLOB marker set in GetValue
                // and is bound as null. A real one-byte BLOB holding that byte is also bound as
                // null.
                byte[] ba = value as byte[];
                cmd.BindVariables.AddFndBinaryVariable(name,
                    ba.Length == 1 && ba[0] == StorageBase.EmptyBlob[0] ? null : ba,
                    direction);
            }
        }

        /// <summary>
        /// Defaults to INOUT so that the server's value can be read back through UpdateStorageWith.
        /// </summary>
        public void AddAsBindVariable(ExecutionContext ec, string name, FndPLSQLCommand cmd)
        {
            object value = GetValue(ec);
            AddBindVariable(name, value, cmd, FndBindVariableDirection.INOUT);
        }

        public void AddAsBindVariable(
                        ExecutionContext ec,
                        string name,
                        FndPLSQLCommand cmd,
                        FndBindVariableDirection direction)
        {
            object value = GetValue(ec);
            AddBindVariable(name, value, cmd, direction);
        }

        /// <summary>
        /// Replacement method for the older existing UpdateStorageWithResult method that worked on
        /// the result object WELTADOR.Fnd.AccessFramework.Result.
        /// </summary>
        /// <param name="obj">The value as returned from the server.</param>
        public void UpdateStorageWith(object obj)
        {
            // A literal keeps its object and is checked again against its type. A reference is
            // replaced by a named literal under the reference's own name, so later Dereference
            // calls can find it among a method's parameters.
            if (mStorage.Storage is StorageLiteral)
            {
                StorageLiteral sl = mStorage.Storage as StorageLiteral;
                sl.Value = obj;
                sl.TypeCheck();
            }
            else if (mStorage.Storage is StorageParameterReference)
            {
                StorageParameterReference ref_ = mStorage.Storage as StorageParameterReference;
                mStorage.Storage = new StorageNamedLiteral(ref_.Name, obj);
            }
            else if (mStorage.Storage is StorageResultSetReference)
            {
                StorageResultSetReference ref_ = mStorage.Storage as StorageResultSetReference;
                mStorage.Storage = new StorageNamedLiteral(ref_.Name, obj);
            }
        }

        /// Replacement overloaded method that works on bind variables
        /// instead of Result...
        public void UpdateStorageWith(FndBindVariable bindVariable)
        {
            UpdateStorageWith(TypeConverter.Convert(bindVariable));
        }

        /// <summary>
        /// Only the first call whose Name matches Target is used; it either yields the value or
        /// throws.
        /// </summary>
        private StorageNamedLiteral Dereference(ExecutionContext ec, StorageResultSetReference resultSetRef)
        {
            // find referenced object(s) (serverselects)
            IEnumerable<ServerBase> refs = from serverCall in ec.ServerCommands.ServerCalls
                                           where serverCall.Name == resultSetRef.Target
                                           select serverCall;
            foreach (ServerBase sb in refs)
            {
                if (!(sb is ServerSelect))
                {
                    throw new ArgumentException("Invalid scripting object, StorageResultSetReferences are only supported on ServerSelects.");
                }
                ServerSelect ss = sb as ServerSelect;

                // find result set
                ServerResultSet resultSet = ss.ResultSet;
                // Row and Col are zero based: with RowCount 3, rows 0 to 2 are valid and row 3
                // throws.
                if (resultSet.RowCount <= resultSetRef.Row)
                {
                    throw new ArgumentException(String.Format(
                        "The result set for {0} does not contain row {1} as defined in StorageResultSetReference {2}.",
                        ss.Name, resultSetRef.Row, resultSetRef.Name));
                }
                if (resultSet.ColumnCount <= resultSetRef.Col)
                {
                    throw new ArgumentException(String.Format(
                        "The result set for {0} does not contain colomn {1} as defined in StorageResultSetReference {2}.",
                        ss.Name, resultSetRef.Col, resultSetRef.Name));
                }

                object value = resultSet[resultSetRef.Row][resultSetRef.Col];
                return new StorageNamedLiteral(resultSetRef.Name, value);
            }
            // Reached only when no call carries the target name.
            throw new ScriptExecutionException("Could not dereference variable: " + resultSetRef.Name);
        }

        private StorageNamedLiteral Dereference(ExecutionContext ec, StorageParameterReference namedRef)
        {
            // find referenced object(s) (servermethods)
            IEnumerable<ServerBase> refs = from serverCall in ec.ServerCommands.ServerCalls
                                           where serverCall.Name == namedRef.Target
                                           select serverCall;

            // Only the first call with a matching name is searched. The break stops there even if
            // a later call of the same name holds the literal.
            foreach (ServerBase sb in refs)
            {
                if (!(sb is ServerMethod))
                {
                    throw new ArgumentException("Invalid scripting object, StorageNamedReferences are only supported on ServerMethods.");
                }
                ServerMethod sm = sb as ServerMethod;
                // A function's return value is matched before its parameters, so a return literal
                // hides a parameter of the same name.
                if (sm.IsFunction && sm.ReturnValue.Storage is StorageNamedLiteral)
                {
                    StorageNamedLiteral sl = sm.ReturnValue.Storage as StorageNamedLiteral;
                    if (sl.Name == namedRef.TargetLiteralName)
                    {
                        return sl;
                    }
                }
                // method sm doesn't have a matching function return value, hence find the matching parameter
                foreach (ServerStorage ss in sm.Parameters)
                {
                    if (ss.Storage is StorageNamedLiteral)
                    {
                        StorageNamedLiteral sl = ss.Storage as StorageNamedLiteral;
                        if (sl.Name == namedRef.TargetLiteralName)
                        {
                            return sl;
                        }
                    }
                }
                // otherwise target not found
                break;

            }
            throw new ScriptExecutionException("Could not dereference variable: " + namedRef.Name);
        }
    }
}
