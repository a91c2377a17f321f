/*
 * Spawns a flag under the controller's container at a named scene object's position. Its FlagData
 * is then registered in the game state, keyed by colony or by map area depending on type.
 */
using System;
using UnityEngine;

public class Flag
{
    public string spawnName;
    public Defines.FlagType type;
    public string target;

    private GameObject flag;

    public void Init(GameState gs)
    {
        flag = Utils.Instantiate(gs.gc.flagPrefab, gs.gc.flagContainer);
        GameObject spawnPosition = GameObject.Find(spawnName);
        flag.transform.position = spawnPosition.transform.position;

        switch (type)
        {
            case Defines.FlagType.Colony:
                // target must name a Colony enum value or Enum.Parse throws, and a second flag for
                // the same colony makes Dictionary.Add throw.
                gs.flagByColony.Add((Defines.Colony)Enum.Parse(typeof(Defines.Colony), target), flag.GetComponent<FlagData>());
            break;
            case Defines.FlagType.MapArea:
                MapArea m = gs.gc.GetMapArea(target);
                FlagData fd = flag.GetComponent<FlagData>();
                // Map-area flags start out showing the area's current controller.
                fd.SetSide(m.controlledBy);
                gs.flagByMapArea.Add(m, fd);
            break;
        }
    }
}
