/*
 * Holds named call parameters in a dictionary and turns the whole object into JSON bytes with the
 * data-contract JSON serializer, reading through the Parameters member it marks for serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Web;
using Weltador.Cloud.ObjectModel.Exceptions;
using Weltador.Cloud.Utils;

namespace Weltador.Cloud.Downlink.Interface
{
    [DataContract]
    [System.ServiceModel.DataContractFormat]
    public class Call
    {
        #region internal variables

        /// <summary>
        /// Backing store for Parameters; both members share this one reference.
        /// </summary>
        internal Dictionary<string, object> mParameters;

        #endregion

        public Call()
        {
            // Starts empty, so Parameters is non-null unless a caller assigns null.
            mParameters = new Dictionary<string, object>();
        }

        /// <summary>
        /// Dictionary of parameter names and parameter values
        /// </summary>
        [DataMember]
        public Dictionary<string, object> Parameters
        {
            get { return mParameters; }
            // Stores the given dictionary reference itself.
            set { mParameters = value; }
        }

        /// <summary>
        /// Convert the calls object data to JSON
        /// </summary>
        /// <returns>call object data in JSON format</returns>
        internal byte[] ToByteArray()
        {
            // Values are typed as object, so each must be a type this serializer can write.
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Weltador.Cloud.Downlink.Interface.Call));
            MemoryStream memoryStream = new MemoryStream();
            jsonSerializer.WriteObject(memoryStream, this);
            // ToArray returns all written bytes whatever the stream position.
            return memoryStream.ToArray();
        }
    }
}
