// Stand-in for UnityEngine.ParticleSystem: plays and stops (no particles are simulated); its main module
// holds the start settings.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constant { get; set; }

			public MinMaxCurve(float constant) : this() { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		// Stand-in for ParticleSystem.MainModule: a view onto the system's start settings.
		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system) { this.system = system; }

			public MinMaxCurve startLifetime { get { return system.lifetime; } set { system.lifetime = value; } }
			public MinMaxCurve startSize { get { return system.size; } set { system.size = value; } }
			public MinMaxCurve startSpeed { get { return system.speed; } set { system.speed = value; } }
		}

		internal MinMaxCurve lifetime = 5f, size = 1f, speed = 5f;
		bool playing;

		public MainModule main { get { return new MainModule(this); } }
		public float startLifetime { get { return lifetime.constant; } set { lifetime = value; } }
		public bool isPlaying { get { return playing; } }

		ParticleSystem[] Targets(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem p in Targets(withChildren))
				p.playing = true;
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (ParticleSystem p in Targets(withChildren))
				p.playing = false;
		}
	}
}
