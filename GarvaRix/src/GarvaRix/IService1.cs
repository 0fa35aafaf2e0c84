/*
 * Declares a WCF service contract with two operations, plus the data contract CompositeType they
 * exchange. CompositeType carries a flag that defaults to true and a text value that defaults to
 * "Hello ".
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Net.NetworkInformation;

namespace GarvaRix
{
    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        string GetData(int value);

        [OperationContract]
        CompositeType GetDataUsingDataContract(CompositeType composite);
    }


    /// <summary>
    /// Only the two properties marked [DataMember] are serialized. The backing fields supply their
    /// starting values.
    /// </summary>
    [DataContract]
    public class CompositeType
    {
        bool boolValue = true;
        string stringValue = "Hello ";

        [DataMember]
        public bool BoolValue
        {
            get { return boolValue; }
            set { boolValue = value; }
        }

        [DataMember]
        public string StringValue
        {
            get { return stringValue; }
            set { stringValue = value; }
        }
    }
}
