/*
 * Simulates and draws ambient NPCs that wander across the pathfinding grid near a fixed origin.
 * Their records live in a persistent NativeList that GetList creates lazily; Add and Remove append
 * to or trim its end. On each Tick where the main camera sees the area and the grid cache is
 * valid, UpdateJob advances timers, frames and movement, then GiveInstructionsJob, chained after
 * it, runs the mode state machine. The main thread waits for both jobs before drawing every NPC
 * with Graphics.DrawMesh, and after Dispose the list is freed and never re-created.
 */
using System;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.NPC
{
	public class NPCManager : INPCManager, ITickable, IDisposable
	{
		private readonly IPathfinderCacheProvider _cacheProvider;
		private readonly ICartographyConverter _converter;
		private readonly INPCDefinition _definition;
		private readonly float3 _origin;
		private readonly float _maxDistanceFromOrigin;
		/// <summary>
		/// Set by Dispose; it stops GetList from allocating again and makes Add and Remove return
		/// early.
		/// </summary>
		private bool _wasDisposed;
		
		private static Vector3 normalScale = Vector3.one;
		private Bounds _bounds;

		/// <summary>
		/// Reused on every Tick so the six frustum planes are computed without allocating a new
		/// array.
		/// </summary>
		private Plane[] _cameraFrustumPlanes = new Plane[6];
		private static Vector3 flippedScale = new Vector3(-1, 1, 1);
		private NativeList<NpcDefinition> _nativeNPCs;
		
		/// <summary>
		/// Allocates the persistent list on first use unless disposed; the other methods go through
		/// here rather than reading the field directly.
		/// </summary>
		private NativeList<NpcDefinition> GetList()
		{
			if (!_nativeNPCs.IsCreated && !_wasDisposed)
			{
				_nativeNPCs = new NativeList<NpcDefinition>(Allocator.Persistent);
			}

			return _nativeNPCs;
		}

		public NPCManager(IPathfinderCacheProvider cacheProvider, ICartographyConverter converter, INPCDefinition definition, float3 origin, float maxDistanceFromOrigin)
		{
			_cacheProvider = cacheProvider;
			_converter = converter;
			_definition = definition;
			_origin = origin;
			_maxDistanceFromOrigin = maxDistanceFromOrigin;
			// Each side of the box is 3 × maxDistance; for example, maxDistance 4 gives a 12-unit
			// cube centred on origin, reaching 6 units each way while NPCs stay within 4.
			_bounds = new Bounds(_origin, Vector3.one * (_maxDistanceFromOrigin * 3));
		}

		public void Add(NPCTypes type, int count = 1)
		{
			if (_wasDisposed) return;
			NPCAnimationSetDefinition animationSet = _definition.GetAnimationSet(type);
			float2 movementSpeed = _definition.GetMovementSpeed(type);

			// One generator per call, so NPCs added together still get different speeds drawn from
			// [movementSpeed.x, movementSpeed.y).
			var random = new Unity.Mathematics.Random(GetRandomSeed());

			for (var i = 0; i < count; i++)
			{
				// New records start as Born with a zero position; GiveInstructionsJob places them
				// on a later Tick.
				GetList().Add(new NpcDefinition
				{
					type = type,
					mode = NPCMode.Born,
					animationSet = animationSet,
					movementSpeed = random.NextFloat(movementSpeed.x, movementSpeed.y)
				});
			}
		}

		public void Remove(int count = 1)
		{
			if (_wasDisposed) return;
			var toRemove = count;
			// Clamped to the list length, so asking for more than exist empties the list, and a
			// count of zero or less removes nothing.
			var maxLoops = math.min(toRemove, GetList().Length);

			for (var i = 0; i < maxLoops; i++)
			{
				GetList().RemoveAt(GetList().Length - 1);
			}
		}

		public void Tick()
		{
			if (Camera.main == null || GetList().Length == 0 || _wasDisposed) return;
			
			GeometryUtility.CalculateFrustumPlanes(Camera.main, _cameraFrustumPlanes);

			// When the box is off-screen nothing runs, so NPCs freeze instead of simulating while
			// unseen.
			if (!GeometryUtility.TestPlanesAABB(_cameraFrustumPlanes, _bounds))
			{
				return;
			}
			
			var cache = _cacheProvider.GetCache(PathfinderMapType.Grid, PathfinderCacheType.Default);
			// GiveInstructionsJob reads travel costs and elevations from this cache, so an invalid
			// cache skips the whole frame.
			if (!cache.isValid) return;

			var updateJob = new UpdateJob
			{
				npcs = GetList(),
				timeDelta = Time.deltaTime,
				translator = _converter.Translator,
			};
			var handle = updateJob.Schedule();
			
			// Reseeds the converter before the instructions job reads its Translator; all of that
			// job's random choices come from translator.random.
			_converter.SetRandomSeed(GetRandomSeed());
			var giveInstructionsJob = new GiveInstructionsJob
			{
				maxDistanceFromOrigin = _maxDistanceFromOrigin,
				originPosition = _origin,
				timeDelta = Time.deltaTime,
				cache = cache,
				translator = _converter.Translator,
				npcs = GetList()
			}.Schedule(handle);
			// Completing the chained handle finishes both jobs, which must happen before the main
			// thread reads the list below.
			giveInstructionsJob.Complete();
			
			var rotation = Camera.main.transform.rotation;
			var eulers = rotation.eulerAngles;
			// Only the camera's pitch is kept, so each mesh tilts with the camera but never turns
			// with its yaw or roll.
			var wantedRotation = Quaternion.Euler(eulers.x, 0, 0);
			
			for (var i = 0; i < GetList().Length; i++)
			{
				var npc = GetList()[i];
				var mat = _definition.GetMaterial(npc.type);
				// DrawMesh draws for the current frame only, so this must run on every visible
				// Tick; flippedScale mirrors the mesh along x.
				Graphics.DrawMesh(_definition.GetMesh(npc.type, npc.currentFrame), Matrix4x4.TRS(npc.currentPosition, wantedRotation, npc.isFlipped ? flippedScale : normalScale), mat, 0);
			}
		}

		private uint GetRandomSeed()
		{
			// Evaluates as 1024 + ((t·100) % 1024)·32, which keeps the seed between 1024 and about
			// 33792 and never at zero, a seed Unity.Mathematics.Random does not accept. Example: t
			// = 12.34 s gives 1234 % 1024 = 210, then 210·32 = 6720, so the seed is 7744.
			return (uint) (1024 + Time.realtimeSinceStartup * 100 % 1024 * 32);
		}

		/// <summary>
		/// Per-NPC state held by value; the jobs read an entry, change that copy and write it back
		/// to the list.
		/// </summary>
		private struct NpcDefinition
		{
			public NPCTypes type;
			public NPCMode mode;
			public float3 currentPosition;
			public float3 targetPosition;
			public float timeSinceLastEvent;
			public float timeLeftInEvent;
			public byte currentFrame;
			public bool isFlipped;
			public NPCAnimationSetDefinition animationSet;
			public float movementSpeed;

			/// <summary>
			/// Returns a changed copy. Looping animations last a random time within timer; one-shot
			/// animations last (length − 0.25) / framerate seconds, so 8 frames at 12 fps gives
			/// 0.646 s, a quarter frame short of wrapping. Modes with no animation last 0.05 to 0.1
			/// s. Resetting timeSinceLastEvent restarts frames at the animation's start.
			/// </summary>
			public static NpcDefinition SetMode(Fennelia.Grid.Translator translator, NpcDefinition npc, NPCMode newMode)
			{
				if (npc.animationSet.TryGet(newMode, out var definition))
				{
					if (definition.looping)
					{
						npc.timeLeftInEvent = translator.random.NextFloat(definition.timer.x, definition.timer.y);
					}
					else
					{
						npc.timeLeftInEvent = (definition.length - 0.25f) / definition.framerate;
					}
				}
				else
				{
					npc.timeLeftInEvent = translator.random.NextFloat(0.05f, 0.1f);
				}
				npc.timeSinceLastEvent = 0;
				npc.mode = newMode;
				return npc;
			}
		}

		[BurstCompile]
		private struct UpdateJob : IJob
		{
			public NativeList<NpcDefinition> npcs;
			public float timeDelta;

			[ReadOnly] public Fennelia.Grid.Translator translator;

			public void Execute()
			{
				for (var i = 0; i < npcs.Length; i++)
				{
					// Entries are structs, so the updated copy has to be written back.
					npcs[i] = Update(npcs[i]);
				}
			}

			private NpcDefinition Update(NpcDefinition npc)
			{
				npc.timeSinceLastEvent += timeDelta;

				if (npc.animationSet.TryGet(npc.mode, out var definition))
				{
					// Frame = (elapsed·framerate mod length) + start − 1, truncated to a byte.
					// Example: 0.5 s at 10 fps with length 4 and start 5 gives 5 mod 4 = 1, and 1
					// + 4 = 5.
					npc.currentFrame = (byte)((npc.timeSinceLastEvent * definition.framerate % definition.length) + (definition.start - 1));
				}

				if (npc.mode == NPCMode.Move)
				{
					var distance = math.distance(npc.currentPosition, npc.targetPosition);

					// A move ends only here, on arrival; GiveInstructionsJob leaves Move
					// untouched.
					if (distance < 0.01f)
					{
						npc = NpcDefinition.SetMode(translator, npc, NPCMode.Stop);
						return npc;
					}
					
					// The mesh is flipped whenever the target lies at a greater x.
					npc.isFlipped = npc.targetPosition.x > npc.currentPosition.x;
					// Each step covers speed·dt but never more than the remaining distance, so
					// lerp cannot overshoot; for example, speed 2, dt 0.02 and distance 0.1 give t
					// = 0.04 / 0.1 = 0.4.
					var t = math.min(npc.movementSpeed * timeDelta, distance) / distance;
					npc.currentPosition = math.lerp(npc.currentPosition, npc.targetPosition, t);
				}

				return npc;
			}
		}

		[BurstCompile]
		private struct GiveInstructionsJob : IJob
		{
			public float maxDistanceFromOrigin;
			public float3 originPosition;
			public float timeDelta;
			[ReadOnly] public PathfinderCache cache;
			[ReadOnly] public Fennelia.Grid.Translator translator;
			public NativeList<NpcDefinition> npcs;

			public void Execute()
			{
				for (int i = 0; i < npcs.Length; i++)
				{
					var npc = npcs[i];

					// True for NPCs outside Born and Move whose current cell has infinite travel
					// cost; such NPCs are forced back to AwaitingInstructions and always take the
					// move branch.
					var isNotInWater = npc.mode is not (NPCMode.Born or NPCMode.Move) &&
					                   float.IsInfinity(cache.Array[cache.IndexOfClamped(translator.WorldToPoint(npc.currentPosition))].travelCost);
					
					if (isNotInWater)
					{
						npc.mode = NPCMode.AwaitingInstructions;
					}
					
					switch (npc.mode)
					{
						case NPCMode.Born:
						{
							npc = Rebirth(npc);
							break;
						}
						case NPCMode.AwaitingInstructions:
						{
							// One roll picks the branch: below 0.5 the NPC tries to move, from 0.5
							// to 0.8 it idles, and otherwise it plays a special animation.
							var random = translator.random.NextFloat();
							
							if (isNotInWater || random < 0.5f)
							{
								// This break leaves the switch, so an NPC with no speed stays
								// AwaitingInstructions and rolls again on the next Tick.
								if (npc.movementSpeed <= 0) break;
								
								// Makes up to diagonalNeighborCount attempts, each with a 25%
								// chance of a spot in the current cell and 75% of a random
								// diagonal neighbour; the inner break stops at the first success.
								for (int j = 0; j < translator.diagonalNeighborCount; j++)
								{
									var result = translator.random.NextFloat() < 0.25f
										? FindLocalTarget(originPosition, maxDistanceFromOrigin, translator.WorldToPoint(npc.currentPosition))
										: FindNeighboringTarget(originPosition, maxDistanceFromOrigin, translator.WorldToPoint(npc.currentPosition));
						
									if (result.success)
									{
										npc.targetPosition = result.position;
										npc = NpcDefinition.SetMode(translator, npc, NPCMode.Start);
										break;
									}
								}

								// A forced NPC that found no target stays AwaitingInstructions and
								// retries next Tick instead of idling on that cell.
								if (npc.mode == NPCMode.AwaitingInstructions && !isNotInWater)
								{
									npc = NpcDefinition.SetMode(translator, npc, GetRandomIdle());
								}
							}
							else if(random < 0.8f)
							{
								npc = NpcDefinition.SetMode(translator, npc, GetRandomIdle());
							}
							else
							{
								npc = NpcDefinition.SetMode(translator, npc, GetRandomSpecial());
							}
							break;
						}
						case NPCMode.Move:
						{
							break;
						}
						default:
						{
							// Timed modes such as Start, Stop, idles and specials count down here;
							// when Start expires it leads into Move, and the others return to
							// AwaitingInstructions.
							npc.timeLeftInEvent -= timeDelta;
							if (npc.timeLeftInEvent < 0)
							{
								npc = NpcDefinition.SetMode(translator, npc, GetNextMode(npc.mode));
							}
							break;
						}
					}

					npcs[i] = npc;
				}
			}

			private NPCMode GetNextMode(NPCMode currentMode)
			{
				switch (currentMode)
				{
					case NPCMode.Start: return NPCMode.Move;
					case NPCMode.Move: return NPCMode.Stop;
					default: return NPCMode.AwaitingInstructions;
				}
			}

			private NPCMode GetRandomIdle() => translator.random.NextFloat() < 0.5f ? NPCMode.Idle1 : NPCMode.Idle2;

			private NPCMode GetRandomSpecial()
			{
				var random = translator.random.NextFloat();
				// The thresholds split the roll into rough thirds, with Special3 taking the
				// slightly larger remainder.
				if (random < 0.33f) return NPCMode.Special1;
				if (random < 0.66f) return NPCMode.Special2;
				return NPCMode.Special3;
			}

			/// <summary>
			/// Tries a spot in the origin's own cell first, then up to diagonalNeighborCount random
			/// diagonal neighbours of it. If every attempt fails, the NPC stays Born with its old
			/// position and is tried again on the next Tick.
			/// </summary>
			private NpcDefinition Rebirth(NpcDefinition npc)
			{
				bool foundTarget = false;
	
				var result = FindLocalTarget(originPosition, maxDistanceFromOrigin, translator.WorldToPoint(originPosition));
				if (result.success)
				{
					npc.currentPosition = result.position;
					foundTarget = true;
				}
				else
				{
					for (int j = 0; j < translator.diagonalNeighborCount; j++)
					{
						result = FindNeighboringTarget(originPosition, maxDistanceFromOrigin, translator.WorldToPoint( originPosition));
						if (result.success)
						{
							npc.currentPosition = result.position;
							foundTarget = true;
							break;
						}
					}
				}

				if (foundTarget)
				{
					npc = NpcDefinition.SetMode(translator, npc, GetRandomIdle());
				}
				
				return npc;
			}

			private TargetResult FindLocalTarget(float3 origin, float maxDistance, int2 point)
			{
				var cachePoint = cache.Array[cache.IndexOfClamped(point)];
				// Picks a random position inside the cell, at the cell's cached elevation.
				var wantedPosition = translator.PointToRandomWorld(point, 0.5f, 0, cachePoint.elevation);
				return GetTargetResult(origin, cachePoint, maxDistance, wantedPosition);
			}

			private TargetResult FindNeighboringTarget(float3 origin, float maxDistance, int2 point)
			{
				// The neighbour index is drawn from [0, diagonalNeighborCount).
				var neighborIndex = translator.random.NextInt(0, translator.diagonalNeighborCount);
				var neighborPoint = point + translator.GetDiagonalNeighbor(neighborIndex);
				var cachePoint = cache.Array[cache.IndexOfClamped(neighborPoint)];
				var wantedPosition = translator.PointToRandomWorld(neighborPoint, 0.5f, 0, cachePoint.elevation);
				return GetTargetResult(origin, cachePoint, maxDistance, wantedPosition);
			}

			/// <summary>
			/// Rejects a spot that is within 0.15 of any NPC's current position (the asking NPC
			/// included), at a different elevation from the origin's cell, on infinite travel cost,
			/// or farther than maxDistance from origin. For example, with maxDistance 3 a spot 3.2
			/// away fails.
			/// </summary>
			private TargetResult GetTargetResult(float3 origin, CachePoint cachePoint, float maxDistance, float3 wantedPosition)
			{
				var originPoint = cache.Array[cache.IndexOfClamped(translator.WorldToPoint(origin))];
				var tooCloseToOtherNPC = false;

				for (int i = 0; i < npcs.Length; i++)
				{
					if (math.distance(npcs[i].currentPosition, wantedPosition) < 0.15f)
					{
						tooCloseToOtherNPC = true;
						break;
					}
				}
				
				if (tooCloseToOtherNPC || cachePoint.elevation != originPoint.elevation || float.IsInfinity(cachePoint.travelCost) || math.distance(wantedPosition, origin) > maxDistance)
				{
					return new TargetResult { success = false };
				}
				return new TargetResult { success = true, position = wantedPosition };
			}

			private struct TargetResult
			{
				public bool success;
				public float3 position;
			}
		}

		/// <summary>
		/// Frees the native list if it was ever allocated; the flag then keeps GetList from
		/// allocating a new one.
		/// </summary>
		public void Dispose()
		{
			if (_nativeNPCs.IsCreated)
			{
				_nativeNPCs.Dispose();
			}

			_wasDisposed = true;
		}
	}
}
