/*
 * Holds a user's tutorial progress and records which navigation prompts are finished, as enum
 * values stored in done_navigation_ids.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace App.Model
{
	/// <summary>
	/// user_tutorial Table Class
	/// </summary>
	public class UserTutorial : ModelBase
	{
	    public List<int> done_navigation_ids;
	    public int step;
	    public string default_name;
	    public int adv_01_id;
	    public int adv_02_id;
	    public int stage_id;
	    public Battle battle;

        public bool IsDoneNavigation(TutorialManager.NavigationId naviId)
        {
            int navigationId = (int)naviId;
            // done_navigation_ids must be non-null before these methods run.
            return done_navigation_ids.Contains(navigationId);
        }

        public void DoneNavigation(TutorialManager.NavigationId naviId)
        {
            // The check keeps each navigation id in the list only once, even when it is marked
            // again.
            if (IsDoneNavigation(naviId) == false)
            {
                int navigationId = (int)naviId;
                done_navigation_ids.Add(navigationId);
            }
        }
	}
}
