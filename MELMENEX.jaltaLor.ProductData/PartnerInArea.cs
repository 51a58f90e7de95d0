/*
 * Pairs a product with a partner product reached at a bus address. AttachPartner returns the
 * partner and, when the disable flag is set, disables it first, and DetachPartner lifts that
 * disable again. The struct holds only references, so the partner's state is shared by every copy.
 */
namespace MELMENEX.jaltaLor.ProductData
{
	using ProductList = System.Collections.Generic.List<Product>;

	/// <summary>
	/// Ein PartnerSubSystem, ist ein Produkt, dass am selben Bus wie das Produkt in Busadresse BusAddress liegt.
	/// </summary>
	public struct PartnerInArea
	{
		private byte			address;
		private Product			product;
		private Product			partner;
		private bool			disable;

		public PartnerInArea (
			Product			product,
			byte			address,
			Product			partner,
			bool			disable
			)
		{
			this.product = product;
			this.address    = address;
			this.partner    = partner;
			this.disable    = disable;
		}

		public Product AttachPartner()
        {
			if (disable)
            {
				Partner.Disable = disable;
			}

			return Partner;
		}

		public void DetachPartner()
		{
			if (disable)
			{
				// The partner is re-enabled only when this pairing is the one that disabled it.
				Partner.Disable = false;
			}
		}

		public bool Disable
		{
			get { return disable;}
		}

		public Product Product
		{
			get { return product;}
		}

		public byte Address
		{
			get { return address;}
		}

		public Product Partner
		{
			get { return partner;}
		}
	}
}
