/*
 * Decides whether a grid point lies inside the outline of an area given as grid points.
 * IsPointInArea copies the area into a temporary native list and runs a chain of jobs.
 * FindEdgesJob fills an edge list, and CreateLoopsJob turns it into loop points and segments,
 * first loop only. GetMainLoopPointsJob copies that loop's points in reverse, and GetMidPointsJob
 * reduces consecutive points to midpoints. GetOutlineIntersectionCountJob then counts midpoints
 * met walking left and right along the point's row. Each job is completed before the next is
 * built, and every temporary buffer is disposed before the result is returned.
 */
using Fennelia.Cartography;
using Fennelia.Utilities;
using Fennelia.Grid;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Grid.Range
{
	public class RangedArea : IRangedArea
	{
		readonly ICartographyConverter _converter;

		public RangedArea(ICartographyConverter converter)
		{
			_converter = converter;
		}

		public bool IsPointInArea(int2[] area, int2 point)
		{
			// Create the array/list we want to store the area within
			var _area = new NativeList<int2>(area.Length, Allocator.Temp);

			// Copy the area data to the native list
			_area.CopyFromNBC(area);

			// Temporary arrays and lists while finding out whether
			// the point is within the area or not.
			var _edges = new NativeList<Edge>(Allocator.Temp);
			var _pointElevation = new NativeList<sbyte>(area.Length, Allocator.Temp);

			var JobCountEdges = new FindEdgesJob
			{
				area = _area,
				translator = _converter.Translator,
				edges = _edges,
				addElevation = false,
				pointElevation = _pointElevation
			};
			// Scheduled and completed at once, so the whole chain runs synchronously within this
			// call.
			var jobCountEdges = JobCountEdges.Schedule();
			jobCountEdges.Complete();

			var _loopPoints = new NativeList<float3>(Allocator.Temp);
			var _loopSegments = new NativeList<int2>(Allocator.Temp);
			var jobSetLoopPoints = new CreateLoopsJob()
			{
				translator = _converter.Translator,
				edges = _edges,
				loopPoints = _loopPoints,
				loopSegments = _loopSegments,
				mainLoopOnly = true
			};
			var jobHandleSetLoopPoints = jobSetLoopPoints.Schedule(jobCountEdges);
			jobHandleSetLoopPoints.Complete();

			// Create a list to store the points we want to check
			var _points = new NativeList<float3>(Allocator.Temp);

			var jobSetLoopPointsList = new GetMainLoopPointsJob()
			{
				loopSegment = _loopSegments,
				loopPoints = _loopPoints,
				points = _points
			};
			var jobHandleSetLoopLoopPointsList = jobSetLoopPointsList.Schedule(jobHandleSetLoopPoints);
			jobHandleSetLoopLoopPointsList.Complete();

			var _midPoints = new NativeList<float3>(Allocator.Temp);

			// Create mid points for the loop points
			var jobCreateMidPoints = new GetMidPointsJob()
			{
				loopPoints = _points,
				points = _midPoints
			};
			var jobHandleMidPoints = jobCreateMidPoints.Schedule(jobHandleSetLoopLoopPointsList);
			jobHandleMidPoints.Complete();

			// Create a list to store the hits we get on either side of the point
			var _hitsXZ = new NativeList<Vector2Int>(Allocator.Temp);

			// Execute the job to check if the point is within the area
			var jobCheckPoints = new GetOutlineIntersectionCountJob()
			{
				loopPoints = _midPoints,
				point = point,
				hitsXZ = _hitsXZ,
				translator = _converter.Translator
			};
			var jobHandleCheckPoints = jobCheckPoints.Schedule(jobHandleMidPoints);
			jobHandleCheckPoints.Complete();

			var returnValue = false;

			// The count job always adds exactly one entry. An odd number of crossings on both
			// sides means inside: a point in a simple loop gives (1, 1) and returns true, while a
			// point left of the area gives (0, 2) and returns false.
			if ((_hitsXZ[0].x % 2 != 0) && (_hitsXZ[0].y % 2 != 0))
			{
				returnValue = true;
			}

			// All eight temporary buffers are released here; none outlives the call.
			_area.Dispose();
			_pointElevation.Dispose();
			_edges.Dispose();
			_loopPoints.Dispose();
			_loopSegments.Dispose();
			_points.Dispose();
			_midPoints.Dispose();
			_hitsXZ.Dispose();

			return returnValue;
		}

		/// <summary>
		/// Nothing to release, because each query allocates and frees its own buffers.
		/// </summary>
		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Segment entries hold a start index in x and a point count in y.
	/// </summary>
	[BurstCompile]
	public struct GetMainLoopPointsJob : IJob
	{
		[ReadOnly]
		public NativeArray<int2> loopSegment;
		[ReadOnly]
		public NativeList<float3> loopPoints;
		public NativeList<float3> points;

		public void Execute()
		{
			// With no segments, points stays empty, and later jobs then find no crossings.
			if (loopSegment.Length < 1) return;
			GetLoopPoints(loopSegment[0].x, loopSegment[0].y);
		}

		void GetLoopPoints(int startIndex, int count)
		{
			// Copies in reverse. Start 4 with count 3 yields loop points 6, 5, 4.
			for (var i = startIndex + count - 1; i >= startIndex; i--)
			{
				points.Add(loopPoints[i]);
			}
		}
	}

	/// <summary>
	/// Turns a closed loop of n points into n edge midpoints.
	/// </summary>
	[BurstCompile]
	public struct GetMidPointsJob : IJob
	{
		[ReadOnly]
		public NativeList<float3> loopPoints;
		public NativeList<float3> points;

		public void Execute() => CreateMidPoints();

		void CreateMidPoints()
		{
			for (var i = 0; i < loopPoints.Length; i++)
			{
				var point = loopPoints[i];
				// The last point pairs with the first, closing the loop.
				var nextPoint = loopPoints[i + 1 >= loopPoints.Length ? 0 : i + 1];

				var dx = point.x + ((nextPoint.x - point.x) * 0.5f);
				var dz = point.z + ((nextPoint.z - point.z) * 0.5f);

				// The y component is forced to 0, so midpoints match only positions whose y is
				// also 0. For example, (1,0,2) and (1,0,3) give (1,0,2.5).
				var midPoint = new float3(dx, 0, dz);
				points.Add(midPoint);
			}
		}
	}

	/// <summary>
	/// Ray-cast along the point's row against edge midpoints.
	/// </summary>
	[BurstCompile]
	public struct GetOutlineIntersectionCountJob : IJob
	{
		[ReadOnly]
		public NativeList<float3> loopPoints;
		[ReadOnly]
		public int2 point;
		[WriteOnly]
		public NativeList<Vector2Int> hitsXZ;
		[ReadOnly]
		public Translator translator;

		public void Execute()
		{
			FindIntersections();
		}

		void FindIntersections()
		{
			var hitsX = 0;
			var hitsZ = 0;

			// Walks from the point's own cell down to column 0. It tests the world position half a
			// cell left of each cell, counting exact float3 matches with a midpoint.
			for (var x = point.x; x >= 0; x--)
			{
				var xyz = new int2(x, point.y);
				var x1 = translator.PointToWorld(xyz);
				x1 += new float3(-0.5f, 0, 0);

				var intersects = loopPoints.Contains(x1);
				if (!intersects) continue;

				hitsX++;
			}

			// The mirror walk runs to the last column, testing half a cell right. The starting
			// cell is examined in both walks; hitsZ holds the right-hand count.
			for (var x = point.x; x < translator.size.x; x++)
			{
				var xyz = new int2(x, point.y);
				var x1 = translator.PointToWorld(xyz);
				x1 += new float3(+0.5f, 0, 0);

				var intersects = loopPoints.Contains(x1);
				if (!intersects) continue;

				hitsZ++;
			}

			hitsXZ.Add(new Vector2Int(hitsX, hitsZ));
		}
	}
}
