using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.ProductData
{
	/// <summary>
    /// BCU und seine Peripherie, die zusammen an einem BCU-Bus liegen,
    /// oder eine Liste von Produkten aufsteigender Gerätegruppe die an einer Schnittstelle zusammen kommunizieren.
    /// Aggregation von Produkten.
	/// </summary>
    public sealed class SubSystem : Element
	{

		/// <summary>
		/// Products holds the BCU and its periphery for this bus or area.
		/// </summary>
		Product[]			products = null;
		/// <summary>
		/// Only meaningful when areaType is not PA; otherwise 0.
		/// </summary>
		byte				address = 0;
		PartnerInArea[]		partnerInAreas = null;
		AreaType			areaType;


		/// <param name="address">BCU-Adresse, falls areaType != PA, sonst 0.</param>
		/// <param name="products">Die Produkte(BCU + Peripherie) des Subsystems.</param>
		/// <param name="partnerInAreas">Eine Liste der PartnerSubSysteme.</param>
		/// <param name="areaType">Definiert, ob es sich um ein Area oder BCU-Bus handelt.</param>
		public SubSystem(
			byte				address,
			Product[]           products,
			PartnerInArea[]		partnerInAreas,
			string				nameResourceID,
			string				helpTextResourceID,
			AreaType			areaType
			)
		{
			this.address        = address;
			this.products       = products;
			this.partnerInAreas = partnerInAreas;
			this.areaType       = areaType;
			this.NameResourceID       = nameResourceID;
			this.HelpTextResourceID   = helpTextResourceID;
		}

		public AreaType AreaType
		{
			get
			{
				return areaType;
			}
		}

		public byte Address
		{
			get
			{
				return address;
			}
		}

		public Product[] Products
		{
			get
			{
				return products;
			}
		}

		public PartnerInArea[] PartnerInAreas
		{
			get
			{
				return partnerInAreas;
			}
		}
	}
}
