using System;
using System.Collections.Generic; 
using System.Linq;

namespace MELMENEX.jaltaLor.ProductData
{
    /// <summary>
    /// Anwendungen die mehrere Applicationsules enthalten sind gemäß dem Composite Pattern von dieser
    /// Klasse abzuleiten.
    /// </summary>
    public abstract class MacroApplication : Application
    {
        protected Application[] microApplications = null;

        /// <summary>
        /// The combined list is built once from all micro applications and cached; later changes to
        /// them are not reflected.
        /// </summary>
        public override Parameter[] Parameters
        {
            get
            {
                if (this.parameters == null)
                {
                    List<Parameter> lstPar = new List<Parameter>();
                    Application[] aApp = this.MicroApplications();
                    foreach (Application app in aApp)
                    {
                        lstPar.AddRange(app.Parameters);
                    }
                    this.parameters = lstPar.ToArray();
                }
                return this.parameters;
            }
        }

        /// <summary>
        /// Returns a new instance of the concrete macro application.
        /// </summary>
        public abstract MacroApplication Create();

        public abstract Application[] MicroApplications();
        protected Application this[int index]
        {
            get
            {
                // MicroApplications is called for its side effect of filling microApplications
                // before indexing.
                if (this.microApplications == null)
                    this.MicroApplications();
                return this.microApplications[index];
            }
        }

        /// <summary>
        /// Gets a list of internally referenced Parameters.
        /// Array items must not be null.
        /// </summary>
        public abstract ObjectReference[] InternalObjectReferences { get; }

        /// <summary>
        /// Tests, if a given parameter is referenced internally.
        /// </summary>
        public abstract bool IsReferenced(Parameter parameter);

        /// <summary>
        /// Gets a list of channels referenced.
        /// Array items must not be null.
        /// </summary>
        public abstract ChannelReference[] ChannelReferences { get; }
    }
}
