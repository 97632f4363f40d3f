/*
 * Serializable record of one bank product's store ids and crystal values, whose product_id is the
 * Google id and to which the matching Google SKU details can be attached.
 */
using UnityEngine;

[System.Serializable]
public class bank_product_struct
{
	public bank_product_struct() {}
	
	public string apple_product_id;
	public string google_product_id;
	
	
	GoogleSkuInfo _google_sku_info;
	
	public GoogleSkuInfo google_sku_info
	{
		get
		{
			return _google_sku_info;
		}
	}
	
	public int base_crystal_value;
	public int bonus_crystal_value;
	public int bouns_research_value;
	
	public int bank_id;
	public string product_id {
		get {
			return google_product_id; 
		}
	}
	
	public bool is_avaible = true;

	public void load_from(GoogleSkuInfo product)
	{
		// Accepts only a SKU whose productId equals google_product_id, and throws
		// ArgumentException otherwise.
		if(google_product_id != product.productId)
		{
			throw new System.ArgumentException("Google product id don't match product id! Check id before calling load_from()");
		}
		_google_sku_info = product;
	}
}
