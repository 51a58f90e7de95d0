using System;

namespace melmenex.uab.Utilities
{
    public sealed class ProcessorFactory
    {
        #region Constructors

        private ProcessorFactory()
        {
        }

        #endregion 

        #region Methods

        /// <summary>
        /// Creates and instance of a processor
        /// </summary>
        /// <param name="typeName">The type name to create</param>
        /// <returns>The created processor.</returns>
        public static IActivationProcessor Create(string typeName)
        {
            // Passing true makes an unknown type name throw TypeLoadException instead of returning
            // null.
            Type type = Type.GetType(typeName, true);

            // Needs a public parameterless constructor; a type that does not implement
            // IActivationProcessor gives null instead of an exception.
            return System.Activator.CreateInstance(type) as IActivationProcessor;
        }

        #endregion
    }
}
