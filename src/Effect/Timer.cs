/*
 * After timer seconds, shows, hides or removes targetObj (the timer's own object by default)
 * according to mode, then stops counting until it is reset. In enable mode a timer aimed at its
 * own object cannot hide it and keep counting, so Start wraps the object in a new TimerTempObj
 * parent that carries a copy of the Timer, then disables itself. When a ReuseManager is above,
 * external enable targets are wrapped the same way. Under a ReuseManager, disable and kill targets
 * are added to its reuseObjects, kill only deactivates, and OnEnable restores the target's
 * starting state and the count.
 */
using System;
using System.Linq;
using UnityEngine;
using Xft;

namespace Effect
{
		public class Timer : MonoBehaviour
		{
				public enum tMode
				{
						enable,
						disable,
						kill
				}
				
				public tMode mode;

				public GameObject targetObj;
				/// <summary>
				/// Seconds counted in Update before Results runs.
				/// </summary>
				public float timer;
				private GameObject tempObj;
				private float thisTime;
				private float deltaTime;
				private ReuseManager reuseManager;

				/// <summary>
				/// Set once Start has finished its setup; OnEnable does nothing until then. If it
				/// is already set at Awake, the state is reset immediately.
				/// </summary>
				[HideInInspector]
				public bool startFlg;
				/// <summary>
				/// Cleared by Results, so the action runs once per reset.
				/// </summary>
				private bool updateFlg = true;

				void Awake()
				{
						if( startFlg )
						{
								ResetStatus();
						}
				}
				
				void Start()
				{
						if( targetObj == null )
						{
								targetObj = this.gameObject;		
						}
						reuseManager = this.gameObject.GetComponentInParent<ReuseManager>();
						if( mode == tMode.disable || mode == tMode.kill )
						{
								if( reuseManager != null )
								{
										if( reuseManager.reuseObjects.Contains(targetObj) == false )
										{
												reuseManager.reuseObjects.Add(targetObj);
										}		
								}
						}

						if( startFlg == true )
						{
							return;
						}
						
						// The helper's Timer keeps the default enable mode; without this check it
						// would wrap itself again.
						if( this.gameObject.name == "TimerTempObj" )
						{
								startFlg = true;
								return;
						}
						if( mode == tMode.enable )
						{
								if( this.targetObj == this.gameObject )
								{
										tempObj = new GameObject("TimerTempObj");
										if( this.gameObject.transform.parent != null )
										{
												tempObj.transform.parent = this.gameObject.transform.parent.transform;	
										}
										tempObj.transform.localPosition = Vector3.zero;
										tempObj.transform.localEulerAngles = Vector3.zero;
										tempObj.transform.localScale = Vector3.one;
										this.gameObject.transform.parent = tempObj.transform;
										
										Timer tempTimer = tempObj.AddComponent<Timer>();
										tempTimer.targetObj = this.targetObj;
										tempTimer.timer = this.timer;
										// The original object is hidden and its Timer disabled,
										// and the helper's Timer counts instead and later shows
										// the original.
										this.gameObject.SetActive(false);
										this.enabled = false;
										return;
								}
								else
								{
										if( reuseManager != null )
										{
												// A target whose name already contains the wrapper
												// marker is not wrapped again.
												if( targetObj.name.IndexOf("(TimerTempObj)") == -1 ) 
												{
														tempObj = new GameObject(this.targetObj.name + "(TimerTempObj)");
														if( this.targetObj.transform.parent != null )
														{
																tempObj.transform.parent = this.targetObj.transform.parent.transform;	
														}
														tempObj.transform.localPosition = Vector3.zero;
														tempObj.transform.localEulerAngles = Vector3.zero;
														tempObj.transform.localScale = Vector3.one;
														this.targetObj.transform.parent = tempObj.transform;
														this.targetObj = tempObj;		
												}
										}
										targetObj.SetActive(false);
								}
						}
						startFlg = true;
				}
				
				void Update()
				{
						if( updateFlg == false )
						{
							return;
						}
						thisTime += Time.deltaTime;
						if(this.thisTime >= timer)
						{
								Results();
						}
				}
				
				void OnEnable()
				{
						if( startFlg == false )
						{
							return;
						}
						ResetStatus();
						
				}
				
				/// <summary>
				/// Puts the target back in its pre-action state (hidden for enable, shown for
				/// disable and kill) and restarts the count.
				/// </summary>
				private void ResetStatus()
				{
						switch (mode)
						{
								case tMode.enable:
										targetObj.SetActive(false);
										break;
								case tMode.disable:
										targetObj.SetActive(true);
										break;
								case tMode.kill:
										targetObj.SetActive(true);
										break;
						}
						this.thisTime = 0f;
						this.updateFlg = true;
				}

				private void Results()
				{
						switch (mode)
						{
								case tMode.enable:
										// Xffect components under the target are reset before it
										// is shown.
										XffectComponent[] xffectCompos = targetObj.GetComponentsInChildren<XffectComponent>();
										foreach( XffectComponent xffectCompo in xffectCompos )
										{
												xffectCompo.Reset();
										}
										targetObj.SetActive(true);
										break;
								case tMode.disable:
										targetObj.SetActive(false);
										break;
								case tMode.kill:
										// With a ReuseManager the target is only deactivated so it
										// can be enabled again; otherwise it is destroyed.
										if( reuseManager != null )
										{
												targetObj.SetActive(false);
										}
										else
										{
												Destroy(targetObj);
										}
										break;
						}
						this.updateFlg = false;
				}
		}
}
