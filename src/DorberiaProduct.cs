using System.Collections;

using UnityEngine;



public class DorberiaProduct
{
    public Hashtable product;

    public DorberiaProduct(Hashtable product)
    {
        this.product = product;
    }
	  
    public string formattedPrice
    {
        get
        {
            return (string)product["formattedPrice"];
        }
        set
        {
            product["formattedPrice"] = value;
        }
    }


    public string getCurrencySymbol()
    {
        return "$";
    }

	// Price as a numerical numner
    public string getPrice()
    { 
        // The raw value is turned into a double and then printed, so getFloatPrice parses this
        // same text a second time.
        return UVUtil.ToDouble(product["price"]).ToString(); 
    }
    public string getDescription()
    {
        return product["text"].ToString();
    }
    public float getFloatPrice()
	{
        return (float)UVUtil.ToDouble(getPrice());
    }
    public long getGems()
    {
        // A product without a gems key reports 0 rather than failing; a missing packs key gives
        // null instead of an empty array.
        if (product.ContainsKey("gems"))
        {
            return UVUtil.ToLong(product["gems"]);
        }

        return 0;
    }

    public string[] getPackIds()
    {
        if (product.ContainsKey("packs"))
        {
            // The cast requires packs to be an ArrayList, and the foreach casts each element to
            // string.
            ArrayList list = (ArrayList)product["packs"];
            string[] packIds = new string[list.Count];

            int i = 0;

            foreach(string zid in list)
            {
                packIds[i++] = zid;
            }

            return packIds;
        }

        return null;
    }

    public string getProductIdentifier()
    {
        return (string)product["id"];
    }

    public override string ToString()
    {
        return "[DorberiaProduct] " + getProductIdentifier() + "    $" + getPrice() + "   " + getGems() + " Gems";
    }
}
