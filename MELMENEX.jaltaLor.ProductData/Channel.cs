/*
 * Ties a product to the application one of its channels runs, and links the application back to
 * this channel so each can reach the other.
 */
namespace MELMENEX.jaltaLor.ProductData
{
    /// <summary>
    /// A channel of a product, running one application.
    /// </summary>
    public class Channel : Element
    {
        Product product;
        Application application;

        public Channel(Product product, Application application, string nameResourceID)
        {
            this.product = product;
            this.application = application;
            this.NameResourceID = nameResourceID;
            // The setter overwrites any earlier link, so an application given to two channels
            // points to the later one.
            application.Channel = this;
        }

        public Product Product
        {
            get { return product; }
        }

        public Application Application
        {
            get { return application; }
        }
    }
}
