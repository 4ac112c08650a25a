using UnityEngine;
using utils;
using Xunit;

namespace Tests.Client.Core
{
	public class PrefabManagerTests : CoreTestBase
	{
		public class PooledEffect : MonoBehaviour, IResettable
		{
			public int resets;

			public void ResetPrefab()
			{
				resets++;
			}
		}

		static PooledEffect AuthorPrefab(object type)
		{
			return Resources.Load<GameObject>(PrefabManager.GetPath(type)).AddComponent<PooledEffect>();
		}

		[Fact]
		public void ReleasedObjectIsReusedByItsType()
		{
			AuthorPrefab(PrefabTypes.Effects.CoinParticle);

			var effect = PrefabManager.GetPrefab<PooledEffect>(PrefabTypes.Effects.CoinParticle);
			Assert.True(effect.gameObject.activeSelf);
			Assert.Equal(PrefabTypes.Effects.CoinParticle, effect.GetComponent<PrefabManagerObject>().type);

			PrefabManager.ReleaseOrDestroy(effect);
			PlayerLoop.RunFrames(2);
			Assert.True(effect != null);
			Assert.False(effect.gameObject.activeSelf);
			Assert.Equal(1, effect.resets);

			Assert.Same(effect, PrefabManager.GetPrefab<PooledEffect>(PrefabTypes.Effects.CoinParticle));
			Assert.True(effect.gameObject.activeSelf);
			// another type does not take it
			Assert.NotSame(effect.gameObject, PrefabManager.GetPrefab(PrefabTypes.Effects.AbilityGlow));
		}

		[Fact]
		public void InstantiatedObjectIsDestroyedNotPooled()
		{
			AuthorPrefab(PrefabTypes.UI.GenericPopup);

			var first = PrefabManager.InstantiatePrefab<PooledEffect>(PrefabTypes.UI.GenericPopup);
			var second = PrefabManager.InstantiatePrefab<PooledEffect>(PrefabTypes.UI.GenericPopup);
			Assert.NotSame(first, second);

			PrefabManager.ReleaseOrDestroy(first.gameObject);
			PlayerLoop.RunFrames(1);
			Assert.True(first == null);
			Assert.NotSame(second, PrefabManager.GetPrefab<PooledEffect>(PrefabTypes.UI.GenericPopup));
		}

		[Fact]
		public void TimedObjectGoesBackToThePool()
		{
			var effect = PrefabManager.GetPrefab(PrefabTypes.Effects.CoinParticle, 1f);

			PlayerLoop.RunFrames(30);
			Assert.True(effect.activeSelf);
			PlayerLoop.RunFrames(60);
			Assert.False(effect.activeSelf);
			Assert.Same(effect, PrefabManager.GetPrefab(PrefabTypes.Effects.CoinParticle));
		}
	}
}
