/*
 * Finds a route between two map areas with a best-first search that expands the open area with the
 * lowest GetF for the moving side. Parent links and step counts are stored on the MapArea objects
 * themselves, so Find resets them on every area before each search. Calculate expands one area per
 * call until the target is closed or nothing is left open.
 */
using UnityEngine;
using System.Collections.Generic;

public class Pathfinding {
	public static List<MapArea> Find(MapArea source, MapArea target, Defines.MovementType movementType, MapArea[] completeMapAreaList, Defines.Side movingSide) {
		// Reset parents and moveCounts
		for (int i=0;i<completeMapAreaList.Length;i++) {
			MapArea mapArea = completeMapAreaList[i];
			mapArea.parent = null;
			mapArea.moveCount = 0;
		}
		
		List<MapArea> openList = new List<MapArea>();
		List<MapArea> closedList = new List<MapArea>();
	
		openList.Add(source);
		
		while (openList.Count > 0 && !closedList.Contains(target)) {
			Calculate(openList, closedList, movementType, target, movingSide);
		}
		
		// The source's parent stays null, so source == target returns null; otherwise the path
		// runs from the first step to the target, e.g. A→B→C gives [B, C].
		bool pathFound = (target.parent != null);
		if (!pathFound) {
			return null;
		}
		
		MapArea current = target;
		List<MapArea> path = new List<MapArea>();
		while (current != source) {
			path.Insert(0, current);
			current = current.parent;
		}
		
		return path;
	}
	
	public static void Calculate(List<MapArea> openList, List<MapArea> closedList, Defines.MovementType movementType, MapArea target, Defines.Side movingSide) {
		MapArea current = null;
		for (int i=0;i<openList.Count;i++) {
			if (current==null || openList[i].GetF(movingSide) < current.GetF(movingSide)) {
				current = openList[i];
			}
		}
		openList.Remove(current);
		closedList.Add(current);
		if (current == target) {
			return;
		}
		
		List<GameObject> neighborList = new List<GameObject>();
		if (movementType == Defines.MovementType.Land) {
			neighborList.AddRange(current.landNeighbours);				
		} else if (movementType == Defines.MovementType.Water) {
			neighborList.AddRange(current.waterNeighbours);				
		} else if (movementType == Defines.MovementType.Both) {
			neighborList.AddRange(current.landNeighbours);
			neighborList.AddRange(current.waterNeighbours);	
		}
		
		for (int i=0;i<neighborList.Count;i++) {
			GameObject neighborGameObject = neighborList[i];
			MapArea mapArea = neighborGameObject.GetComponent<MapArea>();
			
			if (closedList.Contains(mapArea)) {
				continue;
			}

			// An impassable area can be the final target but is never passed through.
			if (!mapArea.IsPassable(movingSide) && mapArea != target) {
				continue;
			}

			if (!openList.Contains(mapArea)) {
				mapArea.parent = current;
				mapArea.moveCount = current.moveCount + 1;
				openList.Add(mapArea);
			} else {
				// An area already open is relinked when reaching it through current takes fewer
				// steps.
				if (mapArea.moveCount > (current.moveCount+1)) {
					mapArea.moveCount = current.moveCount + 1;
					mapArea.parent = current;
				}
			}
		}
	}
}
