/*
 * Splits the user's unused requests into groups for claiming. Life and None requests fill energy
 * groups that close once their summed energy reaches maxEnergyPerGroup, while every RequestLife
 * request goes into a single group. It returns null when the user has no request list.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameRequestsCollator
{
		int maxEnergyPerGroup = 5;
		public GameRequestsCollator ()
		{

		}

		public List<GameRequestGroup> GetGroups ()
		{
				if (UserManager.instance.requests == null) {
						return null;
				}

				List<GameRequestGroup> groups = new List<GameRequestGroup> ();
				GameRequestGroup energyGroup = null;
				GameRequestGroup lifeGroup = null;

				foreach (GameRequest r in UserManager.instance.requests) {
						if (r.used) {
								continue;
						}

						switch (r.type) {
						case GameRequest.RequestType.Life:
						case GameRequest.RequestType.None:
								if (energyGroup == null) {
										energyGroup = new GameRequestGroup ();
								}
								energyGroup.Add (r);
								// The check follows the add, so a group can overshoot: energies 2,
								// 2, 2 close the group at 6.
								if (energyGroup.energy >= maxEnergyPerGroup) {
										groups.Add (energyGroup);
										energyGroup = null;
								}
								break;
						case GameRequest.RequestType.RequestLife:
								if (lifeGroup == null) {
										lifeGroup = new GameRequestGroup ();
								}
								lifeGroup.Add (r);
								break;
						}
				}
				// Closed energy groups come first, then the life group, then the partly filled
				// energy group.
				if (lifeGroup != null) {
						groups.Add (lifeGroup);
				}

				if (energyGroup != null) {
						groups.Add (energyGroup);
				}
				Debug.LogWarning ("Number of groups created : " + groups.Count + " from " +
										UserManager.instance.requests.Count + " Requests");
				return groups;
		}
		

}
