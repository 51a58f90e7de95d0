using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using melmenex.uab.Configuration;
using melmenex.uab.Utilities;

namespace melmenex.uab
{
    /// <summary>
    /// Expected order: Init, then PrepareExecution, then Execute. OnError runs after a failed
    /// activation and must leave the application usable.
    /// </summary>
    public interface IActivationProcessor
    {
        /// <summary>
		/// Initializes activation
		/// </summary>
        /// <param name="data">The configuration data</param>
		/// <param name="task">The current task</param>
		void Init(ActivationProcessorProviderData data, UpdaterTask task);

		/// <summary>
		/// Prepare Execution for Activation.
		/// Usually this method doesn't activate the software, but prepares
		/// the activation. The activation is done later from the Application.
		/// An example would be moving files to a temporary location and set up
		/// a boot task to do the actual activation. The Execute Method would
		/// do that in this instance.
		/// This way, the application that uses this component can for example
		/// shutdown before the actual activation, and than complete the activation.
		/// </summary>
		void PrepareExecution();

		/// <summary>
		/// Execute the activation
		/// </summary>
		void Execute();

		/// <summary>
		/// Execute error handling.
		/// The component should try to restore the application to a usable state, because
		/// activation failed.
		/// </summary>
		void OnError();
    }
}
