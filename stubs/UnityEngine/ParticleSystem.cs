// Stand-in for UnityEngine.ParticleSystem: plays and stops (no particles are simulated); its main module
// holds the start settings.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constant { get; set; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
			public ParticleSystemCurveMode mode { get; set; }

			public MinMaxCurve(float constant) : this() { this.constant = constantMin = constantMax = constant; }
			public MinMaxCurve(float min, float max) : this() { constant = constantMax = max; constantMin = min; mode = ParticleSystemCurveMode.TwoConstants; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
			public float Evaluate(float time) { return constant; }
		}

		public struct MinMaxGradient
		{
			public Color color { get; set; }

			public MinMaxGradient(Color color) : this() { this.color = color; }
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		// Stand-in for ParticleSystem.MainModule: a view onto the system's start settings.
		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system) { this.system = system; }

			public MinMaxCurve startLifetime { get { return system.lifetime; } set { system.lifetime = value; } }
			public MinMaxCurve startSize { get { return system.size; } set { system.size = value; } }
			public MinMaxCurve startSpeed { get { return system.speed; } set { system.speed = value; } }
			public MinMaxCurve startRotation { get { return system.rot; } set { system.rot = value; } }
			public MinMaxCurve startDelay { get { return system.delay; } set { system.delay = value; } }
			public MinMaxGradient startColor { get { return system.color; } set { system.color = value; } }
			public float duration { get { return system.duration; } set { system.duration = value; } }
			public bool loop { get { return system.looping; } set { system.looping = value; } }
			public float simulationSpeed { get { return system.simSpeed; } set { system.simSpeed = value; } }
			public int maxParticles { get { return system.maxCount; } set { system.maxCount = value; } }
			public bool playOnAwake { get { return system.playOnAwake; } set { system.playOnAwake = value; } }
		}

		// Stand-in for ParticleSystem.EmissionModule: whether and how fast particles are emitted.
		public struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system) { this.system = system; }

			public bool enabled { get { return system.emitting; } set { system.emitting = value; } }
			public MinMaxCurve rateOverTime { get { return system.rate; } set { system.rate = value; } }
		}

		internal MinMaxCurve lifetime = 5f, size = 1f, speed = 5f, rot = 0f, delay = 0f, rate = 10f;
		internal MinMaxGradient color = Color.white;
		internal float duration = 5f, simSpeed = 1f;
		internal bool looping = true, playOnAwake = true, emitting = true;
		internal int maxCount = 1000;
		bool playing, paused;
		float playStarted;

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public float startLifetime { get { return lifetime.constant; } set { lifetime = value; } }
		public float startSize { get { return size.constant; } set { size = value; } }
		public float startSpeed { get { return speed.constant; } set { speed = value; } }
		public Color startColor { get { return color.color; } set { color = value; } }
		public float time { get { return playing ? Time.time - playStarted : 0f; } set { } }
		public int particleCount { get { return 0; } }
		public bool isPlaying { get { return playing && !paused && (looping || Time.time - playStarted < duration + lifetime.constant); } }
		public bool isStopped { get { return !playing; } }
		public bool isPaused { get { return paused; } }
		public bool isEmitting { get { return isPlaying; } }

		ParticleSystem[] Targets(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem p in Targets(withChildren))
			{
				p.playing = true;
				p.paused = false;
				p.playStarted = Time.time;
			}
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (ParticleSystem p in Targets(withChildren))
				p.playing = false;
		}
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { foreach (ParticleSystem p in Targets(withChildren)) p.paused = true; }
		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Simulate(float t) { }
		public void Simulate(float t, bool withChildren, bool restart = true) { }
		public void Emit(int count) { }
		public bool IsAlive() { return isPlaying; }
		public bool IsAlive(bool withChildren) { return isPlaying; }
	}
}
