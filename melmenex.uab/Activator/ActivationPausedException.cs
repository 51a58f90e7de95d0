using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

namespace melmenex.uab.Activator
{
    /// <summary>
    /// Represents a error ocurred during the activation process.
    /// </summary>
    [Serializable]
    public class ActivationPausedException : Exception
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationPausedException"/> class.
        /// </summary>
        public ActivationPausedException() : base(Resource.ResourceManager[Resource.MessageKey.ActivationPausedMessage])
		{}
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationPausedException"/> class.
        /// </summary>
        /// <param name="message"></param>
        public ActivationPausedException(string message) : base(message) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationPausedException"/> class.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public ActivationPausedException(string message, Exception innerException) : base(message, innerException) {}

        /// <summary>
        /// The Deserialization ctor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected ActivationPausedException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// The ISerializable implementation
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.Demand, Flags=SecurityPermissionFlag.SerializationFormatter)] 
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // No extra fields are added, so this only adds the security demand on top of the base
            // behavior.
            base.GetObjectData(info,context);
        }

        #endregion
    }
}
