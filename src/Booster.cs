/*
 * A booster type and count that round-trips through a Hashtable holding string values under
 * "BoosterType" and "Amount".
 */
using System;
using System.Collections;

public struct Booster{
    public enum BoosterType{Cross,SuperBomb,Hammer,None}
    public BoosterType boosterType;
    public int amount;
    public Booster(Hashtable ht){
        // Enum.Parse and int.Parse throw on a name or number they can't read.
        boosterType = (BoosterType)Enum.Parse(typeof(BoosterType),ht["BoosterType"].ToString());
        amount = int.Parse(ht["Amount"].ToString());
    }
	public Booster(BoosterType boosterType,int amount){
		this.amount = amount;
		this.boosterType = boosterType;
	}

    public Hashtable ToHashtable(){
        Hashtable ht = new Hashtable();
		ht.Add("BoosterType",boosterType.ToString());
		ht.Add("Amount",amount.ToString());
        return ht;
    }
}
