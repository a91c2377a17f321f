/*
 * Builds a per-colony view of the map. The constructor scans every map area known to the game
 * controller and keeps those belonging to one colony, along with the subset that holds cities. It
 * also records the distinct other colonies reachable by land or water from any of those areas. The
 * lists are filled once and then read by the query methods, which total area weights for a side or
 * count the areas holding that side's units. A static table gives each listed colony a display
 * colour.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColonyData
{
    protected GameState gs;
    protected GameController gc;

    public Defines.Colony colony;
    public static Dictionary<Defines.Colony, Color32> colonyColors;

    static ColonyData()
    {
        colonyColors = new Dictionary<Defines.Colony, Color32>();
        colonyColors.Add(Defines.Colony.Georgia, new Color32(103, 136, 163, 0));
        colonyColors.Add(Defines.Colony.SouthCarolina, new Color32(204, 108, 108, 0));
        colonyColors.Add(Defines.Colony.NorthCarolina, new Color32(129, 127, 121, 0));
        colonyColors.Add(Defines.Colony.Virginia, new Color32(117, 156, 136, 0));
        colonyColors.Add(Defines.Colony.Maryland, new Color32(163, 132, 113, 0));
        // Later colonies reuse the five base colours in a repeating order. Each reuse reads a key
        // added above, so these lines must stay after the base entries or the indexer throws
        // KeyNotFoundException.
        colonyColors.Add(Defines.Colony.Pennsylvania, colonyColors[Defines.Colony.SouthCarolina]);
        colonyColors.Add(Defines.Colony.Delaware, colonyColors[Defines.Colony.Georgia]);
        colonyColors.Add(Defines.Colony.NewJersey, colonyColors[Defines.Colony.NorthCarolina]);
        colonyColors.Add(Defines.Colony.NewYork, colonyColors[Defines.Colony.Virginia]);
        colonyColors.Add(Defines.Colony.Connecticut, colonyColors[Defines.Colony.Maryland]);
        colonyColors.Add(Defines.Colony.RhodeIsland, colonyColors[Defines.Colony.SouthCarolina]);
        colonyColors.Add(Defines.Colony.Massachusetts, colonyColors[Defines.Colony.Georgia]);
        colonyColors.Add(Defines.Colony.NewHampshire, colonyColors[Defines.Colony.NorthCarolina]);
        colonyColors.Add(Defines.Colony.Quebec, colonyColors[Defines.Colony.Maryland]);
        colonyColors.Add(Defines.Colony.Maine, colonyColors[Defines.Colony.SouthCarolina]);
        colonyColors.Add(Defines.Colony.NovaScotia, colonyColors[Defines.Colony.Georgia]);
    }

    public List<MapArea> mapAreas = new List<MapArea>();
    public List<MapArea> mapAreasWithCities = new List<MapArea>();

    /// <summary>
    /// Filled only by the constructor. Each entry is a different colony bordering at least one of
    /// this colony's areas.
    /// </summary>
    public List<Defines.Colony> landNeighbours = new List<Defines.Colony>();
    public List<Defines.Colony> waterNeighbours = new List<Defines.Colony>();

    public ColonyData(GameState gameState, Defines.Colony colony)
    {
        gs = gameState;
        // The controller is found by object name, so a ColonyData can only be built once that
        // object exists in the scene.
        gc = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();

        this.colony = colony;

        List<MapArea> allMapAreas = gc.GetMapAreas();
        for (int i = 0; i < allMapAreas.Count; i++)
        {
            MapArea m = allMapAreas[i];
            if (m.colony == colony)
            {
                mapAreas.Add(m);
                if (m.hasCity)
                {
                    mapAreasWithCities.Add(m);
                }
                // Get all neighbours to this colony.
                for (int j = 0; j < m.landNeighbours.Count; j++)
                {
                    MapArea n = m.landNeighbours[j].GetComponent<MapArea>();
                    // Areas of this same colony are skipped, and Contains keeps each neighbour
                    // once. For example, two areas that both border Virginia add Virginia a single
                    // time.
                    if (n.colony != colony)
                    {
                        if (!landNeighbours.Contains(n.colony))
                        {
                            landNeighbours.Add(n.colony);
                        }
                    }
                }
                // Get all water neighbours to this colony
                for (int k = 0; k < m.waterNeighbours.Count; k++)
                {
                    MapArea n = m.waterNeighbours[k].GetComponent<MapArea>();
                    if (n.colony != colony)
                    {
                        if (!waterNeighbours.Contains(n.colony))
                        {
                            waterNeighbours.Add(n.colony);
                        }
                    }
                }
            }
        }
    }

    public double GetWeight(Defines.Side side)
    {
        // Adds up each area's weight for the side, so a colony with no areas returns 0.
        double weight = 0;
        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea m = mapAreas[i];
            weight += m.GetWeight(side);
        }
        return weight;
    }

    public int GetMapAreaCount()
    {
        return mapAreas.Count;
    }

    public int GetOccupiedMapAreaCount(Defines.Side side)
    {
        int count = 0;
        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea m = mapAreas[i];
            // An area counts once however many of the side's units it holds.
            if (m.GetUnitTypeCount(side) > 0)
            {
                count++;
            }
        }
        return count;
    }
}
