// Part of the meta server stand-in (the game's meta-game server): writes the models as the server's JSON holds them,
// their fields and settable properties, without the getters that the client computes from them
// (SpecialOfferData.boosters, isDiamondBoosterOffer, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace MetaServer
{
	public class StateContractResolver : DefaultContractResolver
	{
		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			return base.GetSerializableMembers(objectType).Where(m => !(m is PropertyInfo) || ((PropertyInfo)m).CanWrite).ToList();
		}
	}
}
