using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.ProductData
{
    /// <summary>
    /// The application of a channel: its parameters and communication objects.
    /// </summary>
    public class Application : Element
    {
        protected Parameter[] parameters;
        CommunicationObject[] communicationObjects;
        Channel channel;

        protected Application()
        {
        }

        public Application(string nameResourceID, Parameter[] parameters, CommunicationObject[] communicationObjects)
        {
            this.NameResourceID = nameResourceID;
            this.parameters = parameters;
            this.communicationObjects = communicationObjects;
            foreach (Parameter parameter in parameters)
            {
                parameter.Application = this;
            }
        }

        public virtual Parameter[] Parameters
        {
            get
            {
                if (parameters == null)
                {
                    parameters = new Parameter[0];
                }
                return parameters;
            }
        }

        public CommunicationObject[] CommunicationObjects
        {
            get
            {
                if (communicationObjects == null)
                {
                    communicationObjects = new CommunicationObject[0];
                }
                return communicationObjects;
            }
        }

        /// <summary>
        /// The kind of matrix the application edits, if any.
        /// </summary>
        public AppType AppType { get; set; }

        /// <summary>
        /// The code function of the code database that runs the application.
        /// </summary>
        public ushort FunctionCode { get; set; }

        /// <summary>
        /// The channel that holds this application; set when the channel is made.
        /// </summary>
        public Channel Channel
        {
            get { return channel; }
            internal set { channel = value; }
        }
    }
}
