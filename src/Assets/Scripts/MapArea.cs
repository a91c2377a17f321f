using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class MapArea : MonoBehaviour, IComparable
{
	public delegate void OnMapUnitAddedEvent(MapUnit mapUnit);
	public event OnMapUnitAddedEvent OnMapUnitAdded;

	public delegate void OnMapUnitRemovedEvent(MapUnit mapUnit);
	public event OnMapUnitRemovedEvent OnMapUnitRemoved;
	
	public static Vector3[] offsetByUnitType = new Vector3[(int) (Defines.UnitType.NativeAmericans) + 1];
	
	public Defines.Colony colony;
	public bool hasCity;
	public string cityName;

	public List<GameObject> landNeighbours;
	public List<GameObject> waterNeighbours;

	public List<MapUnit> mapUnits = new List<MapUnit>();
	public List<MapUnit> movingUnits = new List<MapUnit>();

	public Defines.Side defendingSide = Defines.Side.Neutral;
	
	/// <summary>
	/// Whether the area is enabled for all transactions.
	/// </summary>
	public bool isUsed = true;

	public bool highlighted;
	public Material defaultMaterial;
	public Defines.Side controlledBy = Defines.Side.Neutral;
	
	public bool specialMapArea = false;

	public GameObject mapExtension;
	
	public List<GameObject> mapUnitModelList = new List<GameObject>();

	public GameObject currentUnitAttackingSymbolOverlay;
	
	public Defines.Side currentAnimatedDefendingSide = Defines.Side.Neutral;
	
	public int victoryPoints = 0;
	
	static MapArea()
	{
		offsetByUnitType[(int) Defines.UnitType.BritishRegulars] = new Vector3(0f, 0f, 0.75f);
		offsetByUnitType[(int) Defines.UnitType.ContinentalArmy] = new Vector3(0f, 0f, 0.75f);

		offsetByUnitType[(int) Defines.UnitType.PatriotMilitia] = new Vector3(0f, 0, -0.75f);
		offsetByUnitType[(int) Defines.UnitType.LoyalistMilitia] = new Vector3(0f, 0, -0.75f);

		offsetByUnitType[(int) Defines.UnitType.Hessians] = new Vector3(0f, 0, -2.25f);
		offsetByUnitType[(int) Defines.UnitType.French] = new Vector3(0f, 0, -2.25f);
		offsetByUnitType[(int) Defines.UnitType.NativeAmericans] = new Vector3(0f, 0, 2.25f);
	}

	private bool clicked;
	public MapArea parent;
	public int moveCount;
	public Vector3 unitTrayOffset;
	public float unitTrayRotation;
	public LeanTweenPath boatPath;
	private Vector3 mouseClickPosition;
	private Transform mapOverlayContainer;
	private GameObject mapOverlay;
	public List<MapUnit> tempMapUnits = new List<MapUnit>();	
	public List<MapUnit> adjustedUnits = new List<MapUnit>();
	public bool defendersMoved;
	
	private Material material;
	public Color32? currentClearColor;
	private Color32 currentHighlightColor;	
	private GameController gc;
	
	// Use this for initialization
	void Start ()
	{
		gc = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();
		mapOverlayContainer = GameObject.Find("MapOverlays").transform;
		mapOverlay = null;
		material = GetComponent<Renderer>().material;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		GameState gs = GameState.currentGameState;

		if (GetComponent<MeshCollider>() == null)
		{
			return;
		}

		if (highlighted)
		{
#if UNITY_IOS || UNITY_ANDROID
			if (Input.touchCount > 0 && EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)) 
			{
				clicked = false;

				return;
			}
			   
			RaycastHit hit;
			Ray ray = gc.cameraController.GetCamera().ScreenPointToRay(Input.mousePosition);
			
			if (GetComponent<MeshCollider>().Raycast(ray, out hit, 1000f))
			{
				Texture2D uv = GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
				
				Color32 pixelUV =  uv.GetPixelBilinear(hit.textureCoord.x, hit.textureCoord.y);
				
				if (pixelUV.r == 255)
				{
					if (Input.GetMouseButtonDown(0)) 
					{
						clicked = true;
						mouseClickPosition = Input.mousePosition;
					}
					  
					if (clicked && Input.GetMouseButtonUp(0))
					{
						clicked = false;
						float d = Vector3.Distance(mouseClickPosition, Input.mousePosition);

						if (d < 15f)
						{
							gs.phaseLookup[gs.currentPhase].OnMapAreaClick(this);
						}
					}
				}
				else
				{
					clicked = false;
				}
			}
#else			
			if (EventSystem.current.IsPointerOverGameObject()) return;
  
			RaycastHit hit;
			Ray ray = gc.cameraController.GetCamera().ScreenPointToRay(Input.mousePosition);
			
			if (GetComponent<MeshCollider>().Raycast (ray, out hit, 1000f))
			{
				Texture2D uv = GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
				
				Color32 pixelUV =  uv.GetPixelBilinear(hit.textureCoord.x, hit.textureCoord.y);
				
				if (pixelUV.r == 255)
				{
					if (Input.GetMouseButtonDown(0)) 
					{
						clicked = true;
					}
					else if (Input.GetMouseButtonUp(0) && clicked)
					{
						clicked = false;
						gs.phaseLookup[gs.currentPhase].OnMapAreaClick(this);
					}
				}
				else
				{
					clicked = false;
				}
			}
#endif
		}
		else
		{
			clicked = false;
		}	
	}

	public static void ClearAllHighlights()
	{
		GameController gc = GameState.currentGameState.gc;
	
		List<MapArea> mapAreaList = gc.GetMapAreas();

		foreach (MapArea ma in mapAreaList)
		{
			ma.SetHighlighted(false, gc.mapColorClear, false);
		}
	}

	public void SetHighlighted(bool highlight, Color highlightColor, bool pulse = false)
	{
		if (!isUsed) return;

		GameController gc = GameState.currentGameState.gc;
	
		if (highlight)
		{
			if (pulse)
			{
				material.shader = gc.pulseShader;
				material.SetColor("_MainColor", highlightColor);
			}
			else
			{
				material.shader = gc.multiplyShader;
				material.SetColor("_MainColor", highlightColor);
			}

			currentHighlightColor = highlightColor;
		}
		else
		{
			material.shader = gc.multiplyShader;

			if (currentClearColor == null)
			{
				material.SetColor("_MainColor", gc.mapColorClear);
			}
			else
			{
				material.SetColor("_MainColor", (Color32) currentClearColor);
			}
		}
		
		highlighted = highlight;
	}

	/// <summary>
	/// Updates the material. Subject to change
	/// </summary>
	public void UpdateMaterial()
	{
		if (!isUsed) return;

		GameController gc = GameState.currentGameState.gc;
		
		if (highlighted)
		{
			material.SetColor("_MainColor", currentHighlightColor);
		}
		else
		{
			material.shader = gc.multiplyShader;
			
			if (currentClearColor == null)
			{
				material.SetColor("_MainColor", gc.mapColorClear);
			}
			else
			{
				material.SetColor("_MainColor", (Color32) currentClearColor);
			}
		}
	}

	/// <summary>
	/// Sets whether or not the area is dissabled for all transactions.
	/// </summary>
	/// <param name="isUsed">If set to <c>true</c> is used.</param>
	public void SetUsed(bool isUsed)
	{
		GameController gc = GameState.currentGameState.gc;

		this.isUsed = isUsed;

		if (isUsed)
		{
			material.SetColor("_MainColor", gc.mapColorClear);
		}
		else
		{
			material.SetColor("_MainColor", gc.mapColorDisabled);
		}
	}
	
	/// <summary>
	/// Adds the map unit. First it checks to see if there is a unit that matches side and type and adds them
	/// if none then change neutral (only natives have a neutral side) to the one passed in, make sure there is a dynamic mapunit per map unit
	/// add the natives at start
	/// </summary>
	/// <param name="m">M.</param>
	public void AddMapUnit(MapUnit m)
	{
		bool found = false;

		for(int i = 0; i < mapUnits.Count; i++)
		{
			MapUnit mapUnit = mapUnits[i];

			if (mapUnit.side == m.side || mapUnit.side == Defines.Side.Neutral || m.side == Defines.Side.Neutral)
			{
				if (mapUnit.type == m.type)
				{
					mapUnit.count += m.count;
					found = true;
					break;
				}
			}
		}

		if (!found)
		{
			mapUnits.Add(ObjectCopier.Clone(m));
		
			//sets if there is no other units and this isn't a special map area
			if (!specialMapArea && (defendingSide == Defines.Side.Neutral))
			{
				defendingSide = m.side;
			}

			//set the side of the mapunit that is neutral to whatever side this mapunit is
			if (!specialMapArea)
			{
				if (GetUnitTypeCount(Defines.Side.British) > 0 && GetUnitTypeCount(Defines.Side.American) <= 0)
				{
					for(int i = 0; i < mapUnits.Count; i++)
					{
						if (mapUnits[i].side == Defines.Side.Neutral)
						{
							mapUnits[i].side = Defines.Side.British;
						}
					}
				}
				else if (GetUnitTypeCount(Defines.Side.American) > 0 && GetUnitTypeCount(Defines.Side.British) <= 0)
				{
					for(int i = 0; i < mapUnits.Count; i++)
					{
						if (mapUnits[i].side == Defines.Side.Neutral)
						{
							mapUnits[i].side = Defines.Side.American;
						}
					}
				}
			}
		}

		if (OnMapUnitAdded != null) OnMapUnitAdded(m);

		if (!specialMapArea)
		{
			UpdateMapUnits();
		}
	}

	/// <summary>
	/// Removes the map unit.
	/// </summary>
	/// <param name="m">M.</param>
	public void RemoveMapUnit(MapUnit m)
	{
		for(int i = 0; i < mapUnits.Count; i++)
		{
			MapUnit mapUnit = mapUnits[i];

			if (mapUnit.side == m.side && mapUnit.type == m.type)
			{
				mapUnit.count -= m.count;

				if (mapUnit.count <= 0)
				{
					mapUnits.Remove(mapUnit);
				}

				break;
			}
			else if (mapUnit.type == Defines.UnitType.NativeAmericans && mapUnit.side == Defines.Side.Neutral &&
				         mapUnit.type == m.type)
			{
				mapUnit.count -= m.count;

				if (mapUnit.count <= 0)
				{
					mapUnits.Remove(mapUnit);
				}

				break;				
			}
		}

		//updates the defending side if it is not longer there
		if (defendingSide != Defines.Side.Neutral)
		{
			int count = GetUnitTypeCount(defendingSide);

			if (count <= 0)
			{
				Defines.Side tmpSide = defendingSide == Defines.Side.American ? Defines.Side.British : Defines.Side.American;

				if (GetUnitTypeCount(tmpSide) > 0)
				{
					defendingSide = tmpSide;
				}
				else
				{
					defendingSide = Defines.Side.Neutral;
				}
			}
		}

		//checks to see if there isn't anyone native left
		bool nonNativesPresent = false;
		
		for(int i = 0; i < mapUnits.Count; i++)
		{
			if (mapUnits[i].type != Defines.UnitType.NativeAmericans)
			{
				nonNativesPresent = true;
				break;
			}
		}
		
		if (!nonNativesPresent)
		{
			for(int i = 0; i < mapUnits.Count; i++)
			{
				if (mapUnits[i].type == Defines.UnitType.NativeAmericans)
				{
					mapUnits[i].side = Defines.Side.Neutral;
				}
			}

			defendingSide = Defines.Side.Neutral;
		}

		if (OnMapUnitRemoved != null) OnMapUnitRemoved(m);

		if (!specialMapArea)
		{
			UpdateMapUnits();
		}
	}
	
	/// <summary>
	/// Adds a moving unit.
	/// </summary>
	/// <param name="m">M.</param>
	public void AddMovingUnit(MapUnit m)
	{
		bool found = false;
		
		for(int i = 0; i < movingUnits.Count; i++)
		{
			MapUnit mapUnit = movingUnits[i];

			if (mapUnit.side == m.side && mapUnit.type == m.type)
			{
				mapUnit.count += m.count;
				found = true;
				break;
			}
		}
		
		if (!found)
		{
			movingUnits.Add(ObjectCopier.Clone(m));
		}

		if (!specialMapArea)
		{
			UpdateMapUnits();
		}		
	}
	
	/// <summary>
	/// Removes the map unit from the moving units.
	/// </summary>
	/// <param name="m">M.</param>
	public void RemoveMovingUnit(MapUnit m)
	{
		for(int i = 0; i < movingUnits.Count; i++)
		{
			MapUnit mapUnit = movingUnits[i];

			if (mapUnit.side == m.side && mapUnit.type == m.type)
			{
				mapUnit.count -= m.count;
				
				if (mapUnit.count <= 0)
				{
					movingUnits.Remove(mapUnit);
				}
				
				break;
			}
		}
		
		if (!specialMapArea)
		{
			UpdateMapUnits();
		}		
	}
	
	public void ClearAdjustedUnits()
	{
		adjustedUnits.Clear();
	}
	
	public void AddAdjustedUnit(MapUnit m)
	{
		bool found = false;
		
		for(int i = 0; i < adjustedUnits.Count; i++)
		{
			MapUnit mapUnit = adjustedUnits[i];

			if (mapUnit.side == m.side && mapUnit.type == m.type)
			{
				mapUnit.count += m.count;
				found = true;
				break;
			}
		}
		
		if (!found)
		{
			adjustedUnits.Add(ObjectCopier.Clone(m));
		}		
	}
	
	/// <summary>
	/// Removes the map unit from the adjusted units.
	/// </summary>
	/// <param name="m">M.</param>
	public void RemoveAdjustedUnit(MapUnit m)
	{
		for(int i = 0; i < adjustedUnits.Count; i++)
		{
			MapUnit mapUnit = adjustedUnits[i];

			if (mapUnit.side == m.side && mapUnit.type == m.type)
			{
				mapUnit.count -= m.count;
				
				if (mapUnit.count <= 0)
				{
					adjustedUnits.Remove(mapUnit);
				}
				
				break;
			}
		}		
	}

	/// <summary>
	/// Updates the map units in the various forms.
	/// </summary>
	public void UpdateMapUnits()
	{
		int i, j;	
    // Destroy all old stuff first
		for (i = 0; i < transform.childCount; i++)
		{
			Destroy(transform.GetChild(i).gameObject);
		}

		//destroy all the 3d models we have for this map area
		for(i = 0; i < mapUnitModelList.Count; i++)
		{
			Destroy(mapUnitModelList[i]);
		}

		//deletes the old overlay and readds the new one
		if (mapOverlay != null)
		{
			gc.cameraController.RemoveMapOverlay(mapOverlay);
			Destroy(mapOverlay);
		}

		mapUnitModelList.Clear();

		mapUnits.Sort();

		float heightModifier = 0;
		int lastType = -1;
		int lastSide = -1;
		int positionOffset = 0;
		bool atLeastOneUnit = false;

		List<GameObject> defendingUnitOverlayList = new List<GameObject>();
		List<GameObject> pendingUnitOverlayList = new List<GameObject>();
		List<GameObject> movingUnitOverlayList = new List<GameObject>();

		for(i = 0; i < mapUnits.Count; i++)
		{
			MapUnit m = mapUnits[i];

			//resets spacing if there is a new type of unit
			if (lastType != -1 && lastType != (int) m.type)
			{
				heightModifier += 0.5f;
				positionOffset += 12;
			}

			//resets defaults if there is a new side in the list to be charted
			if (lastSide != -1 && lastSide != (int) m.side)
			{
				heightModifier = 0f;
				positionOffset = 0;
			}
			
			lastType = (int) m.type;
			lastSide = (int) m.side;

			GameObject unitModel = Utils.Instantiate(Resources.Load("Prefabs/MapUnits/" +
				(gc.unitStyle == Defines.UnitStyle.Cubes ? MapUnit.cubePrefabs[(int) m.type] : MapUnit.modelPrefabs[(int) m.type])) as GameObject,
			                                         GameObject.Find("MapUnits").gameObject);

			int position = 0;

			if (defendersMoved)
			{
				if (m.side == currentAnimatedDefendingSide)
				{
					position = -1;
				}
				else
				{
					position = 1;
				}
			}
	
			unitModel.transform.position = GetPositionByUnitType(m.type, position);

			if (position == 0)
			{
				unitModel.transform.rotation = Quaternion.Euler(new Vector3(0, 180f, 0)); 
			}
			else
			{
				unitModel.transform.rotation = GetRotationPositionType(position);
			}

			unitModel.GetComponent<UnitData>().side = m.side;
			
			mapUnitModelList.Add(unitModel);

			GameObject unitOverlay = Utils.Instantiate2D(MapUnit.unitCountOverlay[(int) m.type]);
			unitOverlay.GetComponentInChildren<Text>().text = m.count.ToString();

			if (m.side == defendingSide)
			{
				defendingUnitOverlayList.Add(unitOverlay);
			}
			else
			{
				pendingUnitOverlayList.Add(unitOverlay);
			}

			atLeastOneUnit = true;
		}

		foreach (MapUnit m in movingUnits)
		{
			GameObject unitOverlay = Utils.Instantiate2D(MapUnit.unitCountOverlay[(int) m.type]);
			unitOverlay.GetComponentInChildren<Text>().text = m.count.ToString();

			movingUnitOverlayList.Add(unitOverlay);

			atLeastOneUnit = true;
		}

		//only draw the overlay if there is stuff in it
		if (atLeastOneUnit) 
		{
			GameObject overlayContainer = Utils.Instantiate2D(Resources.Load("Prefabs/UI/MapAreaOverlay") as GameObject, mapOverlayContainer.gameObject);
			overlayContainer.transform.localPosition = new Vector3 (unitTrayOffset.x, unitTrayOffset.y + 2f, unitTrayOffset.z - 2f);

			mapOverlay = overlayContainer;

			gc.cameraController.AddMapOverlay(mapOverlay);

			GameObject defendingPanel = overlayContainer.transform.Find("DefendingUnitsPanel").gameObject;
			
			//places the ones in the defending army on the defendingPanel
			for (i = 0; i < defendingUnitOverlayList.Count; i++)
			{
				GameObject unit = defendingUnitOverlayList[i];

				unit.transform.SetParent(defendingPanel.transform);
				unit.transform.localScale = Vector3.one;
				unit.transform.localPosition = Vector3.zero;
			}

			GameObject movingPanel = overlayContainer.transform.Find("PendingUnitsPanel").gameObject;

			bool atLeastOnePending = false;			
		
			//places the pending ones on the movingPanel
			for (i = 0; i < pendingUnitOverlayList.Count; i++)
			{
				GameObject unit = pendingUnitOverlayList[i];

				unit.transform.SetParent(movingPanel.transform);
				unit.transform.localScale = Vector3.one;
				unit.transform.localPosition = Vector3.zero;

				atLeastOnePending = true;
			}

			bool atLeastOneMoving = false;

			//places the ones in the moving army on the movingPanel
			for (i = 0; i < movingUnitOverlayList.Count; i++)
			{
				GameObject unit = movingUnitOverlayList[i];
				
				unit.transform.SetParent(movingPanel.transform);
				unit.transform.localScale = Vector3.one;
				unit.transform.localPosition = Vector3.zero;

				atLeastOneMoving = true;
			}

			GameObject symbolPanel = overlayContainer.transform.Find("SymbolPanel").gameObject;

			if (atLeastOnePending)
			{
				currentUnitAttackingSymbolOverlay = Utils.Instantiate(MapUnit.unitAttackingSymbolOverlay, symbolPanel);	
			}

			if (atLeastOneMoving)
			{
				Utils.Instantiate(MapUnit.unitMovingSymbolOverlay, symbolPanel);			
			}

			if (mapExtension != null)
			{
				mapExtension.SetActive(true);
			}
			
			float zoomPer = gc.cameraController.GetZoomPercentage();

			//size the mapoverlay 
			float scale = 1f + (zoomPer * 1.5f);

			//their is a smaller scaling for smaller screens
			if (Utils.ScreenSizeInInches() < 6f)
			{
				scale = 2.25f + (zoomPer * 1f);
			}

			overlayContainer.transform.localScale = new Vector3(scale, scale, 1f);
		}
		else
		{
			if (mapExtension != null)
			{
				mapExtension.SetActive(false);
			}
		}

		GameState gs = GameState.currentGameState;

		if (victoryPoints > 0 && gs.scenario.victoryType == Defines.VictoryType.VictoryPoints)
		{
			if (mapUnits.Count == 0 || controlledBy == Defines.Side.Neutral || GetUnitTypeCount(controlledBy) <= 0)
			{
				controlledBy = Defines.Side.Neutral;
				gs.flagByMapArea[this].SetSide(Defines.Side.Neutral);
			}
		}
	}

	/// <summary>
	/// Gets the unit count.
	/// </summary>
	/// <returns>The unit count.</returns>
	public int GetUnitCount()
	{
		int unitCount = 0;
		
		for(int i = 0; i < mapUnits.Count; i++)
		{
			unitCount += mapUnits[i].count;
		}

		return unitCount;
	}
	
	/// <summary>
	/// Gets the type of the unit type moving count.
	/// </summary>
	/// <returns>The unit type moving count.</returns>
	/// <param name="ut">Ut.</param>
	public int GetUnitTypeMovingCount(Defines.UnitType ut, Defines.Side s)
	{
		for(int i = 0; i < movingUnits.Count; i++)
		{
			if (movingUnits[i].side == s && movingUnits[i].type == ut)
			{
				return movingUnits[i].count;
			}
		}

		return 0;
	}

	/// <summary>
	/// Gets the type of the unit type count.
	/// </summary>
	/// <returns>The unit type count.</returns>
	/// <param name="ut">Ut.</param>
	public int GetUnitTypeCount(Defines.UnitType ut, Defines.Side s)
	{
		for(int i = 0; i < mapUnits.Count; i++)
		{
			if (mapUnits[i].side == s && mapUnits[i].type == ut)
			{
				return mapUnits[i].count;
			}
		}
		
		return 0;
	}

	/// <summary>
	/// Does not consider side.
	/// </summary>
	/// <returns>The unit type count.</returns>
	/// <param name="ut">Ut.</param>
	public int GetUnitTypeCount(Defines.UnitType ut)
	{
		for(int i = 0; i < mapUnits.Count; i++)
		{
			if (mapUnits[i].type == ut)
			{
				return mapUnits[i].count;
			}
		}
		
		return 0;
	}

	public int GetUnitTypeCount(Defines.Side s)
	{
		int unitCount = 0;

		for(int i = 0; i < mapUnits.Count; i++)
		{
			MapUnit mapUnit = mapUnits[i];

			if (mapUnit.side == s)
			{
				unitCount += mapUnit.count;
			}
		}

		return unitCount;
	}

	/// <summary>
	/// Gets the unit count.
	/// </summary>
	/// <returns>The unit count.</returns>
	public int GetAdjustedUnitCount()
	{
		int unitCount = 0;
		
		for(int i = 0; i < mapUnits.Count; i++)
		{
			unitCount += mapUnits[i].count;
		}
		
		for(int i = 0; i < adjustedUnits.Count; i++)
		{
			unitCount += adjustedUnits[i].count;
		}

		return unitCount;
	}

	public int GetAdjustedUnitTypeCount(Defines.UnitType ut)
	{
		int unitCount = 0;
		
		for(int i = 0; i < mapUnits.Count; i++)
		{
			if (mapUnits[i].type == ut)
			{
				unitCount += mapUnits[i].count;
			}
		}

		for(int i = 0; i < adjustedUnits.Count; i++)
		{
			if (adjustedUnits[i].type == ut)
			{
				unitCount += adjustedUnits[i].count;
			}
		}

		return unitCount;
	}
	
	public int GetAdjustedUnitTypeCount(Defines.Side s)
	{
		int unitCount = 0;

		for(int i = 0; i < mapUnits.Count; i++)
		{
			MapUnit mapUnit = mapUnits[i];
			
			if (mapUnit.side == s)
			{
				unitCount += mapUnit.count;
			}
		}
		
		for(int i = 0; i < adjustedUnits.Count; i++)
		{
			MapUnit adjustedUnit = adjustedUnits[i];

			if (adjustedUnit.side == s)
			{
				unitCount += adjustedUnit.count;
			}
		}

		return unitCount;
	}

	public override string ToString()
	{
		return name;
	}

	public int GetF(Defines.Side movingSide)
	{
		return GetG() + GetH(movingSide);
	}
	
	public int GetG()
	{
		return moveCount;
	}
	
	public int GetH(Defines.Side movingSide)
	{
		return 0;
	}

	public bool IsPassable(Defines.Side movingSide)
	{
		if (GetUnitTypeCount(movingSide == Defines.Side.American? Defines.Side.British : Defines.Side.American) > 0 ||
		    GetUnitTypeCount(Defines.Side.Neutral) > 0)
		{
			return false;
		}
				
		return true;
	}
	
	public Vector3 GetPositionByUnitType(Defines.UnitType unitType, int positionType = 0)
	{
		Vector3 unitTypePosition = new Vector3(offsetByUnitType[(int) unitType].x, 0, offsetByUnitType[(int) unitType].z);
		
		//change the position by the rotation
		unitTypePosition = Quaternion.Euler(0, unitTrayRotation, 0) * unitTypePosition;
		
		float x = unitTrayOffset.x + unitTypePosition.x;
		float y = unitTrayOffset.y + unitTypePosition.y + 2.1f;
		float z = unitTrayOffset.z + unitTypePosition.z;
		
		Vector3 rVec = new Vector3(x, y, z);
			
		//if the positionType is zero then it stays in the center
		if (positionType != 0)
		{
			Vector3 q = Quaternion.Euler(0, unitTrayRotation + 90, 0) * Vector3.forward;
			q.Scale(new Vector3(positionType * 2f, 1f, positionType * 2f));
			
			//slightly offset them
			rVec += q;
		}

		return rVec;
	}
	
	/// <summary>
	/// Gets the rotation direction specific to the unit tray position.
	/// </summary>
	/// <returns>The rotation position type.</returns>
	/// <param name="positionType">Position type.</param>
	public Quaternion GetRotationPositionType(int positionType = 0)
	{
		//front and back move differently
		if (positionType <= 0)
		{
			return Quaternion.Euler(0, unitTrayRotation + 90, 0);
		}
		else
		{
			return Quaternion.Euler(0, unitTrayRotation + 270, 0);
		}
	}
	
	public int CompareTo(object obj) 
	{
		MapArea m = obj as MapArea;
		return name.CompareTo(m.name);
	}

	public double GetWeight(Defines.Side side)
	{
		double unitWeight = 0;
		List<Defines.UnitType> unitTypeList = GameController.unitTypeListBySide[side];

		for (int i = 0; i < unitTypeList.Count; i++)
		{
			int c = GetAdjustedUnitTypeCount(unitTypeList[i]);
			unitWeight += c * BaseAI.unitWeights[unitTypeList[i]];
		}
		
		return unitWeight;
	}
}
