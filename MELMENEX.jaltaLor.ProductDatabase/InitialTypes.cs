using MELMENEX.jaltaLor.ProductData;

namespace MELMENEX.jaltaLor.ProductDatabase
{
    /// <summary>
    /// The product database plug-in: the logic module, the products it can hold and the general
    /// functions. Each call gives new instances, since a product holds its parameters' values.
    /// </summary>
    public class InitialTypes : IInitialTypes
    {
        public void InitializeProductDB()
        {
            PDBStringResources.RootName = "MELMENEX.jaltaLor.ProductDatabase";
            PDBStringResources.AssemblyName = typeof(InitialTypes).Assembly.Location;
        }

        public Product InitDeviceConfiguration()
        {
            return new LogicModule();
        }

        public Product[] GetProducts()
        {
            return new Product[] { new EmptyArea(), new InputModule(), new ExtensionModule(), new BusCoupler() };
        }

        public Product GetGeneralFunction()
        {
            return new GeneralFunction();
        }
    }
}
