/*
 * Plain data record for one chest: its tier, coin value, prizes, new unlock ids, id and a
 * retrievable flag.
 */
using System;
using Match3Engine.Data;
using System.Collections.Generic;

namespace Match3Engine.Models
{
	public class ChestModel
	{
        public ChestTier type;
		public int coinValue;
		public List<PrizeData> prizes;
		public List<String> newUnlocks;
        public String id;
		public bool retrievable;
    }
}
