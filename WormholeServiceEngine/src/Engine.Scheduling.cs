/*
 * Works out when each backup module should next run and selects which modules to check or snapshot
 * at a given minute. GetNextTime turns a module's frequency, schedules and postponement state into
 * minutes until the next run, or a negative code. GetUrgency uses that number, together with how
 * long the machine has been idle, to decide whether a change check goes ahead now. GetJobList
 * fills the shared JobList for the current minute, and ProcessCheckJobList works through those
 * indices, runs change checks, saves per-module file counts and always clears JobList when it
 * finishes. MoveVSSLog moves a shadow-copy error log into the master folder and archives the
 * previous copy.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO;
using System.Reflection;
using Wormhole.Common;
using Lannoto.MailNotification;

namespace Wormhole.ServiceEngine
{
	/// <summary>
	/// Logically and physically associates the ServiceEngine
	/// and Worm Wrapper interfaces.
	/// </summary>
	public partial class Engine : System.ServiceProcess.ServiceBase
	{
		/// <summary>
		/// Returns the minutes until the module's next automatic run. The value comes from its
		/// Simple schedules when the frequency is Schedule or BackoffSchedule, and from the
		/// frequency rules in the switch otherwise. A negative value is one of the status codes
		/// listed below.
		/// </summary>
		private int GetNextTime(int JobNumber)
		{
			// -1 = error, -2 = on changed, -3 = on backoff, -4 = auto not allowed
			if(!(ModuleManagerList[JobNumber].WormWatcherStatus()))
			{
				return -1;
			}

			// If the schedule settings cannot be read, AllowAuto is not checked and the
			// calculation goes ahead.
			ScheduleSettings SchedSet;
			if(GetScheduleSettings(ModuleManagerList[JobNumber].InternalModule.ModuleName, out SchedSet))
			{
				if(!(SchedSet.AllowAuto))
				{
					return -4;
				}
			}

			if(ModuleManagerList[JobNumber].PostponedData.TryAgain)
			{
				return -3;
			}

			// The time is read once, so every branch measures from the same instant.
			DateTime TimeNow = System.DateTime.Now;
			// A SortedList keeps the candidate times in ascending order, and its keys prevent two
			// schedules from adding the same slot twice.
			SortedList<DateTime, int> SchedTimes = new SortedList<DateTime, int>();
			foreach(Schedule sched in ModuleManagerList[JobNumber].InternalModule.Schedules)
			{
				if(sched.ScheduleType == Definitions.ScheduleType.Simple)
				{
					// Today's date with the schedule's hour and minute, and zero seconds.
					DateTime _Time = new DateTime(TimeNow.Year, TimeNow.Month, TimeNow.Day, sched.StartHour, sched.StartMinute, 0);
					if(sched.Days.Contains(TimeNow.DayOfWeek) && (TimeNow < _Time))
					{
						if(!(SchedTimes.ContainsKey(_Time)))
						{
							SchedTimes.Add(_Time, 0);
						}
					} else 
					{
						// Searches up to seven days ahead of today's slot, so a schedule that runs
						// only on today's weekday, once today's time has passed, gets next week's
						// slot.
						int DayAddCount = 7;
						// The loop stops at the first listed weekday. If the schedule has no days
						// listed, nothing is added.
						while(DayAddCount > 0)
						{
							_Time = _Time.AddDays(1);
							if(sched.Days.Contains(_Time.DayOfWeek))
							{
								if(!(SchedTimes.ContainsKey(_Time)))
								{
									SchedTimes.Add(_Time, 0);
									break;
								} else 
								{
									break;
								}
							}
							DayAddCount--;
						}
					}
				}
			}

			Definitions.Frequencies _Frequency = ModuleManagerList[JobNumber].InternalModule.Frequency;

			// The list is ascending, so the first time after now is the soonest. For example, at
			// 09:10 with candidates 10:00 and a later day's 08:00, the result is 50. The cast
			// truncates, so at 09:10:30 the result is 49. If there are no Simple schedule times, a
			// Schedule frequency falls through to the switch, which has no case for it, and ends
			// at -1.
			if(SchedTimes.Count > 0)
			{
				if(_Frequency == Definitions.Frequencies.Schedule || _Frequency == Definitions.Frequencies.BackoffSchedule)
				{
					foreach(KeyValuePair<DateTime, int> de in SchedTimes)
					{
						if(de.Key > TimeNow)
						{
							return (int)de.Key.Subtract(TimeNow).TotalMinutes;
						}
					}
					return -1;
				}
			}

			DateTime Hour1 = ModuleManagerList[JobNumber].InternalModule.Hour1;
			DateTime Hour2 = ModuleManagerList[JobNumber].InternalModule.Hour2;

			// These stay at MinValue for every frequency except OnceDaily and TwiceDaily, and only
			// those two cases read them.
			DateTime TriggeredHour = System.DateTime.MinValue;
			DateTime	NotTriggeredHour = System.DateTime.MinValue;

			//DEFAULTS
			if(_Frequency == Definitions.Frequencies.UseDefault)
			{
				// Only the frequency and hours are replaced here. The checks below then set
				// TriggeredHour from DefaultHour1 or DefaultHour2.
				_Frequency = xMaster.DefaultFrequency;
				Hour1 = xMaster.DefaultHour1;
				Hour2 = xMaster.DefaultHour2;
			}
			if(_Frequency == Definitions.Frequencies.OnceDaily)
			{
				TriggeredHour = Hour1;
			} else if(_Frequency == Definitions.Frequencies.TwiceDaily)
			{
				// The full DateTime values are compared, and the earlier of the two becomes
				// TriggeredHour. Equal hours make TwiceDaily impossible, so the method returns -1.
				int Compare = DateTime.Compare(Hour1, Hour2);
				if(Compare == 0)
				{
					return -1;
				}
				if(Compare > 0)
				{
					TriggeredHour = Hour2;
					NotTriggeredHour = Hour1;
				} else 
				{
					TriggeredHour = Hour1;
					NotTriggeredHour = Hour2;
				}
			}

			switch(_Frequency)
			{
				// Aims at the next :00 or :30. At 10:10 the result is 20 and at 10:45 it is 15. At
				// exactly :00 or :30 the result is a full 30 minutes.
				case Definitions.Frequencies.EveryThirty:
				{
					if(TimeNow.Minute < 30)
					{
						return (30 - TimeNow.Minute);
					} else 
					{
						return (60 - TimeNow.Minute);
					}
				}
				case Definitions.Frequencies.EveryHour:
				{
					// At exactly :00 the result is 60, not 0.
					return (60 - TimeNow.Minute);
				}
				case Definitions.Frequencies.EveryFrequencyMinutes:
				case Definitions.Frequencies.BackoffMinutes:
				{
					// The next slot is the previous automatic snapshot plus the interval. If that
					// slot has already passed, it becomes now, which gives 0 minutes. For example,
					// with the previous run at 10:00, a 15-minute interval and now at 10:07:30,
					// the result is the ceiling of 7.5, which is 8.
					DateTime MinutesTime = ModuleManagerList[JobNumber].PreviousAutoSnapshotTime.AddMinutes(ModuleManagerList[JobNumber].InternalModule.FrequencyHoursOrMinutes);
					if(TimeNow > MinutesTime)
					{
						MinutesTime = TimeNow;
					}
					TimeSpan _Diff;

					// During a blacklisted period, the span returned by IsModuleBlacklisted is
					// itself the result, rounded up to whole minutes.
					if(Wormhole.Common.WhCopyUtilities.IsModuleBlacklisted(ModuleManagerList[JobNumber].InternalModule, MinutesTime, out _Diff))
					{
						return (int)Math.Ceiling(_Diff.TotalMinutes);
					}

					_Diff = MinutesTime.Subtract(TimeNow);
					return (int)Math.Ceiling(_Diff.TotalMinutes);
				}
				case Definitions.Frequencies.EveryXHours:
				case Definitions.Frequencies.BackoffHours:
				{
					// The previous snapshot plus the hour interval is pushed to the next whole
					// hour. Only the minute field is looked at, and the seconds are kept. For
					// example, 08:20 plus 2 hours is 10:20, which becomes 11:00.
					DateTime HoursMinsTime = ModuleManagerList[JobNumber].PreviousAutoSnapshotTime.AddHours(ModuleManagerList[JobNumber].InternalModule.FrequencyHoursOrMinutes);
					if(HoursMinsTime.Minute != 0)
					{
						HoursMinsTime = HoursMinsTime.AddMinutes(60 - HoursMinsTime.Minute);
					}
					// An overdue slot moves to the next whole hour after now. At 10:30 that is
					// 11:00, which is 30 minutes away.
					if(TimeNow > HoursMinsTime)
					{
						HoursMinsTime = TimeNow;
						if(TimeNow.Minute != 0)
						{
							HoursMinsTime = TimeNow.AddMinutes(60 - TimeNow.Minute);
						}
					}
					TimeSpan _Diff;
					// If the slot falls in a blacklisted period, the returned span is added to it
					// and the result is rounded up to a whole hour again.
					if(Wormhole.Common.WhCopyUtilities.IsModuleBlacklisted(ModuleManagerList[JobNumber].InternalModule, HoursMinsTime, out _Diff))
					{
						HoursMinsTime = HoursMinsTime.Add(_Diff);
						if(HoursMinsTime.Minute != 0)
						{
							HoursMinsTime = HoursMinsTime.AddMinutes(60 - HoursMinsTime.Minute);
						}
					}

					_Diff = HoursMinsTime.Subtract(TimeNow);
					return (int)Math.Ceiling(_Diff.TotalMinutes);
				}
				case Definitions.Frequencies.EveryTwoHours:
				{
					// 13:21 < 14:00 (60) < 16:00 (120)
					if(TimeNow.Hour%2 == 0)
					{
						return (120 - TimeNow.Minute);
					} else 
					{
						return (60 - TimeNow.Minute);
					}
				}
				case Definitions.Frequencies.EveryOddHours:
				{
					// 13:21 (60) < 15:00 (120) < 17:00 (180)
					if(TimeNow.Hour%2 == 1)
					{
						return (120 - TimeNow.Minute);
					} else 
					{
						return (60 - TimeNow.Minute);
					}
				}
				// Now is placed before the first time, between the two times, or after the second
				// time, and the minutes to the next one are returned. With 08:00 and 18:30 and now
				// at 12:15, the result is 6*60 - 15 + 30 = 375. At 20:10 the result is 4*60 + 8*60
				// - 10 = 710, which lands on 08:00 the next day.
				case Definitions.Frequencies.TwiceDaily:
				{
					if(TimeNow.Hour < TriggeredHour.Hour)
					{
						return ((TriggeredHour.Hour - TimeNow.Hour) * 60) - TimeNow.Minute + TriggeredHour.Minute;
					} 
					if(TimeNow.Hour > NotTriggeredHour.Hour)
					{
						return ((24 - TimeNow.Hour) * 60) + (TriggeredHour.Hour * 60) - TimeNow.Minute + TriggeredHour.Minute;
					}
					if(TimeNow.Hour > TriggeredHour.Hour && TimeNow.Hour < NotTriggeredHour.Hour)
					{
						return ((NotTriggeredHour.Hour - TimeNow.Hour) * 60) - TimeNow.Minute + NotTriggeredHour.Minute;
					}
					else if(TimeNow.Hour == TriggeredHour.Hour && TimeNow.Minute < TriggeredHour.Minute)
					{
						return TriggeredHour.Minute - TimeNow.Minute;
					}
					else if(TimeNow.Hour == TriggeredHour.Hour && TimeNow.Minute >= TriggeredHour.Minute)
					{
						return ((NotTriggeredHour.Hour - TimeNow.Hour) * 60) - TimeNow.Minute + NotTriggeredHour.Minute;
					}
					else if(TimeNow.Hour == NotTriggeredHour.Hour && TimeNow.Minute < NotTriggeredHour.Minute)
					{
						return NotTriggeredHour.Minute - TimeNow.Minute;
					}
					else if(TimeNow.Hour == NotTriggeredHour.Hour && TimeNow.Minute >= NotTriggeredHour.Minute)
					{
						// GO TO NEXT DAY
						return ((24 - TimeNow.Hour) * 60) + (TriggeredHour.Hour * 60) - TimeNow.Minute + TriggeredHour.Minute;
					}
					// SHOULD NEVER GET HERE
				break;
				}
				// With a time of 07:30 and now at 22:00, the result is 2*60 + 7*60 + 30 = 570,
				// which lands on 07:30 the next day. At 07:30 exactly, the result is a full day of
				// 1440 minutes.
				case Definitions.Frequencies.OnceDaily:
				{
					if(TimeNow.Hour < TriggeredHour.Hour)
					{
						return ((TriggeredHour.Hour - TimeNow.Hour) * 60) - TimeNow.Minute + TriggeredHour.Minute;
					}
					if(TimeNow.Hour == TriggeredHour.Hour && TimeNow.Minute < TriggeredHour.Minute)
					{
						return TriggeredHour.Minute - TimeNow.Minute;
					}
					if(TimeNow.Hour == TriggeredHour.Hour && TimeNow.Minute >= TriggeredHour.Minute)
					{
						// GO TO NEXT DAY
						return ((24 - TimeNow.Hour) * 60) + (TriggeredHour.Hour * 60) - TimeNow.Minute + TriggeredHour.Minute;
					}
					if(TimeNow.Hour > TriggeredHour.Hour)
					{
						// GO TO NEXT DAY
						return ((24 - TimeNow.Hour) * 60) + (TriggeredHour.Hour * 60) - TimeNow.Minute + TriggeredHour.Minute;
					}
				break;
				}
				case Definitions.Frequencies.OnChangedOnly :
				{
					return -2;
				}
				case Definitions.Frequencies.None :
				{
					return -1;
				}
			} // SWITCH
			return -1;
		} // GETNEXTTIME

		/// <summary>
		/// Decides whether a change check should run now. For several frequencies, a run that is
		/// further away needs a longer idle period before the check goes ahead.
		/// </summary>
		private bool GetUrgency(int JobNumber)
		{
			DateTime _Now = System.DateTime.Now;
			// CompareTo below 1 means now is no later than five minutes after the last snapshot
			// finished, so no check runs inside that window.
			if((_Now.CompareTo(ModuleManagerList[JobNumber].Urgency_LastSnapshotFinished.AddMinutes(5))) < 1)
			{
				return false;
			}
			int _NextTime = GetNextTime(JobNumber);
			// -1 = error, -2 = on changed, -3 = on backoff, -4 = auto not allowed

			if(_NextTime == -2)
			{ // ON CHANGED ONLY
				if(ModuleManagerList[JobNumber].ChangeCount >= ModuleManagerList[JobNumber].InternalModule.Hour1.Year || !ModuleManagerList[JobNumber].TookCheckYet)
				{
					return true;
				}
				return false;
			} 
			// A module waiting to retry after being postponed is always checked.
			if(_NextTime == -3)
			{
				return true;
			}
			if(_NextTime == -5)
			{
				return true;
			}
			// This catches the error code -1, the auto-not-allowed code -4, and a result of 0.
			if(_NextTime < 1)
			{
				return false;
			} else if(_NextTime > 30)
			{
				if(IdleTime.GetIdleTime() > 120000)
				{
					return true;
				}
			}  else if(_NextTime > 15)
			{
				if(IdleTime.GetIdleTime() > 60000)
				{
					return true;
				}
			} else if(_NextTime > 5)
			{
				if(IdleTime.GetIdleTime() > 3000)
				{
					return true;
				}
			}  else if(_NextTime > 0)
			{
				return true;
			}
			return false;
		} // GETURGENCY

		/// <summary>
		/// Rebuilds the shared JobList for the minute given in _DateTime. With Snapshot set, it
		/// adds the modules due for an automatic snapshot. Otherwise it adds the modules that have
		/// never had a change check. ScheduleTypes records true for a Simple-schedule match and
		/// false for a minute or hour interval match, and has no entry for other frequencies. The
		/// return value is false on every normal path, including the early exit, and true only when
		/// an exception was caught.
		/// </summary>
		private bool GetJobList(bool Snapshot, DateTime _DateTime, out SortedList<int, bool> ScheduleTypes)
		{
			ScheduleTypes = new SortedList<int, bool>();
			try
			{
				// The list is cleared first, so indices from an earlier call never carry over,
				// even when the method returns early.
				JobList.Clear();

				DateTime _NotBefore = StartTime.AddMinutes(5);
				// Nothing is selected until more than five minutes have passed since StartTime.
				if(_DateTime.CompareTo(_NotBefore) < 1)
				{
					return false;
				}

				if(Snapshot)
				{
					for(int i=0;i<ModuleManagerList.Count;i++)
					{
						if(!(ModuleManagerList[i].WormWatcherStatus()))
						{
							WriteToLog((int)Definitions.Errors.MSG,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_GET_JOBLIST_INCOMPLETE);
							continue;
						}
						if(ModuleManagerList[i].ModuleStatus == Definitions.Status.PendingShadowCopyCreation)
						{
							WriteToLog((int)Definitions.Errors.MSG,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_MODULE_PP_VSS, null);
							continue;
						}

						// Logging of each module's change state is wrapped in a catch that
						// swallows errors. A failure there, such as an empty IncludeList, does not
						// stop selection.
						if(xMaster.LogTraces > 0)
						{
							try
							{
								if(ModuleManagerList[i].ChangeCount == 0 && (!ModuleManagerList[i].FirstTime()))
								{
									if(ModuleManagerList[i].TookCheckYet == false)
									{
										WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_TOOK_CHECK_YET);
									} else 
									{
										WriteToLog((int)Definitions.Errors.MSG,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_NO_CHANGES);
									}
								} else if(ModuleManagerList[i].ChangeCount > 0 && (!ModuleManagerList[i].FirstTime()))
								{
									WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_CHANGES, "(" + ModuleManagerList[i].ChangeCount.ToString() +
										" changes pending)");
								} else if(ModuleManagerList[i].ChangeCount == 0 && ModuleManagerList[i].FirstTime())
								{
									if(DestDrive == null || DestDrive.DeviceID == null || DestDrive.DeviceID == "")
									{
										WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_HAS_NEVER_INITIALISED);
									} else if(ModuleManagerList[i].InternalModule.IncludeList[0].LatestDestPath != "")
									{
										// Path.GetPathRoot takes the drive root, such as "E:\",
										// to see whether the destination drive is attached.
										if(Directory.Exists(Path.GetPathRoot(ModuleManagerList[i].InternalModule.IncludeList[0].LatestDestPath)))
										{
											WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_HAS_PREVIOUS_AND_IS_ATTACHED);
										} else 
										{
											WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_HAS_PREVIOUS_AND_WAS_ATTACHED);
										}
									}
								} else 
								{
									if(DestDrive == null || DestDrive.DeviceID == null || DestDrive.DeviceID == "")
									{
										WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_NO_CHANGES_INIT_AND_NOT_ATTACHED);
									} else if(ModuleManagerList[i].InternalModule.IncludeList[0].LatestDestPath != "")
									{
										if(Directory.Exists(Path.GetPathRoot(ModuleManagerList[i].InternalModule.IncludeList[0].LatestDestPath)))
										{
											WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_NO_CHANGES_INIT_AND_ATTACHED);
										} else 
										{
											WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_NO_CHANGES_INIT_BUT_DISCONNECTED);
										}
									}
								}
							} catch{}
						}

						Definitions.Frequencies _Frequency = ModuleManagerList[i].InternalModule.Frequency;

						// The module's own frequency is tested here, before UseDefault is
						// resolved. A default that resolves to Schedule reaches the switch below,
						// whose Schedule case continues without adding anything.
						if(_Frequency == Definitions.Frequencies.Schedule || _Frequency == Definitions.Frequencies.BackoffSchedule)
						{
							foreach(Schedule sched in ModuleManagerList[i].InternalModule.Schedules)
							{
								switch(sched.ScheduleType)
								{
									case Definitions.ScheduleType.Simple:
									{
										// A match needs the exact hour and minute plus today's
										// weekday. The break leaves the day loop after the first
										// matching day.
										if(sched.StartHour == _DateTime.Hour && sched.StartMinute == _DateTime.Minute)
										{
											foreach(DayOfWeek d in sched.Days)
											{
												if(d == _DateTime.DayOfWeek)
												{
													JobList.Add(i);
													// SortedList.Add throws on a duplicate key, so any
													// existing entry is removed before it is added
													// again.
													if(ScheduleTypes.ContainsKey(i))
													{
														ScheduleTypes.Remove(i);
													}
													ScheduleTypes.Add(i, true);
													FTRACE("Found schedule match: " + sched.StartHour.ToString() + ":" + sched.StartMinute.ToString());
													break;
												}
											}
										}
										break;
									}
								}
							}
							// Skips the frequency switch, because scheduled modules are handled
							// entirely by the matching above.
							continue;
						}

						DateTime Hour1 = ModuleManagerList[i].InternalModule.Hour1;
						DateTime Hour2 = ModuleManagerList[i].InternalModule.Hour2;

						//DEFAULTS
						if(ModuleManagerList[i].InternalModule.Frequency == Definitions.Frequencies.UseDefault)
						{
							_Frequency = xMaster.DefaultFrequency;
							Hour1 = xMaster.DefaultHour1;
							Hour2 = xMaster.DefaultHour2;
						}
						switch(_Frequency)
						{
							case Definitions.Frequencies.Schedule :
							case Definitions.Frequencies.BackoffSchedule :
							{
								continue;
							}
							case Definitions.Frequencies.EveryThirty :
							{
								// Unlike the other cases, this one adds the module on every call
								// with no check of the minute, so how often the module is selected
								// depends on how often this method is called.
								WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_AUTO_EVERY_MINS);
								JobList.Add(i);
								break;
							}
							case Definitions.Frequencies.EveryHour :
							{
								if(_DateTime.Minute == 0)
								{
									WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_AUTO_EVERY_HOUR);
									JobList.Add(i);
								}
								break;
							}
							case Definitions.Frequencies.EveryOddHours :
							{
								if(_DateTime.Minute == 0 && _DateTime.Hour%2 == 1)
								{
									WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_AUTO_EVERY_ODD_HOURS);
									JobList.Add(i);
								}
								break;
							}
							case Definitions.Frequencies.EveryTwoHours :
							{
								if(_DateTime.Minute == 0 && _DateTime.Hour%2 == 0)
								{
									WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_AUTO_EVERY_TWO_HOURS);
									JobList.Add(i);
								}
								break;
							}
							case Definitions.Frequencies.TwiceDaily:
							{
								if(Hour1.Hour == _DateTime.Hour && Hour1.Minute == _DateTime.Minute ||
									Hour2.Hour == _DateTime.Hour && Hour2.Minute == _DateTime.Minute)
								{
									WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_AUTO_TWICE_DAILY);
									JobList.Add(i);
								}
								break;
							}
							case Definitions.Frequencies.OnceDaily :
							{
								if(Hour1.Hour == _DateTime.Hour && Hour1.Minute == _DateTime.Minute)
								{
									WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_AUTO_ONCE_DAILY);
									JobList.Add(i);
								}
								break;
							}
							case Definitions.Frequencies.OnChangedOnly :
							{
								// Selected only when the pending change count is strictly above
								// the module's FuzzyCount.
								if(ModuleManagerList[i].ChangeCount > ModuleManagerList[i].InternalModule.Details.FuzzyCount)
								{
									WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_AUTO_ON_CHANGED);
									JobList.Add(i);
								}
								break;
							}
							case Definitions.Frequencies.BackoffMinutes :
							case Definitions.Frequencies.EveryFrequencyMinutes :
							{
								// Elapsed time is measured from DateTime.Now rather than from
								// _DateTime.
								TimeSpan _Diff = System.DateTime.Now.Subtract(ModuleManagerList[i].PreviousAutoSnapshotTime);
								TimeSpan _Interval = System.TimeSpan.FromMinutes(ModuleManagerList[i].InternalModule.FrequencyHoursOrMinutes);

								if(_Diff.CompareTo(_Interval) >= 0)
								{
									WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_IS_BACKOFF_OR_AUTO);
									JobList.Add(i);
									if(ScheduleTypes.ContainsKey(i))
									{
										ScheduleTypes.Remove(i);
									}
									ScheduleTypes.Add(i, false);
								}
								break;
							}
							case Definitions.Frequencies.BackoffHours :
							case Definitions.Frequencies.EveryXHours :
							{
								// Hour intervals are tested only on the hour. For example, with
								// the previous run at 08:05 and a 2-hour interval, at 10:00 only
								// 1:55 has passed and the module is not added, but at 11:00 it is.
								if(_DateTime.Minute == 0)
								{
									TimeSpan _Diff = System.DateTime.Now.Subtract(ModuleManagerList[i].PreviousAutoSnapshotTime);
									TimeSpan _Interval = System.TimeSpan.FromHours(ModuleManagerList[i].InternalModule.FrequencyHoursOrMinutes);

									if(_Diff.CompareTo(_Interval) >= 0)
									{
										WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_IS_BACKOFF_OR_AUTO);
										JobList.Add(i);
										if(ScheduleTypes.ContainsKey(i))
										{
											ScheduleTypes.Remove(i);
										}
										ScheduleTypes.Add(i, false);
									}
								}
								break;
							}
						}
					}

					// Postponed and blacklisted modules are adjusted only when at least one module
					// has already been selected.
					if(JobList.Count > 0)
					{
						for(int i=0;i<ModuleManagerList.Count;i++)
						{
							if(ModuleManagerList[i].PostponedData.TryAgain)
							{
								FTRACE("Found module: " + ModuleManagerList[i].InternalModule.ModuleName + " as postponed");
								// The retry wait is five minutes, or the module's own minute
								// interval if that is shorter. For example, with a 3-minute
								// interval and the last attempt 2 minutes ago, the module is
								// removed. After 3 minutes it is added.
								TimeSpan _MinimumPostponeTime = System.TimeSpan.FromMinutes(5);
								if(ModuleManagerList[i].InternalModule.Frequency == Definitions.Frequencies.EveryFrequencyMinutes || ModuleManagerList[i].InternalModule.Frequency == Definitions.Frequencies.BackoffMinutes)
								{
									if(ModuleManagerList[i].InternalModule.FrequencyHoursOrMinutes < 5)
									{
										_MinimumPostponeTime = System.TimeSpan.FromMinutes(ModuleManagerList[i].InternalModule.FrequencyHoursOrMinutes);
									}
								}
								TimeSpan _ActualPostponeTime = _DateTime.Subtract(ModuleManagerList[i].PostponedData.LastAttempt);
								TRACE("Elapsed time = " + _ActualPostponeTime.ToString());
								if(_ActualPostponeTime.CompareTo(_MinimumPostponeTime) >= 0)
								{
									if(!(JobList.Contains(i)))
									{
										FTRACE("Adding postponed module " + i.ToString() + " to joblist");
										JobList.Add(i);
									}
								} else 
								{
									if(JobList.Contains(i))
									{
										JobList.Remove(i);
									}
								}
							}
						}

						// NOW CHECK FOR BLACKLIST
						List<int> Removes = new List<int>();
						foreach(int mmindex in JobList)
						{
							TimeSpan _Diff;
							if(WhCopyUtilities.IsModuleBlacklisted(ModuleManagerList[mmindex].InternalModule, _DateTime, out _Diff))
							{
								TRACE("Removing Blacklisted Module: " + ModuleManagerList[mmindex].InternalModule.ModuleName);
								// A blacklisted module also has any pending postponement
								// cancelled, not only its place in this run.
								ModuleManagerList[mmindex].PostponeCancel();
								Removes.Add(mmindex);
							}
						}
						foreach(int remove in Removes)
						{
							JobList.Remove(remove);
						}
					}

					return false;
				}

				// This path never selects by schedule. It skips modules that are not being
				// watched, are waiting for a shadow copy, or have a network source, and it adds
				// only those that have not yet had a change check.
				for(int i=0;i<ModuleManagerList.Count;i++)
				{
					if(!(ModuleManagerList[i].WormWatcherStatus()))
					{
						WriteToLog((int)Definitions.Errors.MSG,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_CHECK_JOBLIST_INCOMPLETE);
						continue;
					}
					if(ModuleManagerList[i].ModuleStatus == Definitions.Status.PendingShadowCopyCreation)
					{
						WriteToLog((int)Definitions.Errors.MSG,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_MODULE_PP_VSS, null);
						continue;
					}
					if(ModuleManagerList[i].IsSourceNetworkDrive)
					{
						WriteToLog((int)Definitions.Errors.MSG,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_SRC_IS_NET_XXX, null);
						continue;
					}
					if(ModuleManagerList[i].TookCheckYet == false)
					{
						WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_FORCE_CHECK);
						JobList.Add(i);
					} else 
					{
						WriteToLog((int)Definitions.Errors.MSG,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_PICK_A_DEVICE);
					}
				}
				return false;
			} catch(Exception e)
			{
				WriteToLog((int)Definitions.Errors.WARN,MethodBase.GetCurrentMethod().Name,-1,  (int)Definitions.Errors.FAIL_EXCEPTION_GET_JOBLIST, null, e);
				return true;
			}
		}

		/// <summary>
		/// Works through the indices left in JobList. It confirms that the destination device is
		/// attached and writable, loads the stored file counts, runs a change check for each module
		/// that passes its permission and urgency tests, and then saves the counts. The finally
		/// block clears JobList and refreshes the cached master settings on every path, including
		/// the early returns.
		/// </summary>
		private void ProcessCheckJobList()
		{
			BreakJoblist = false;
			TRACE("Process Check Joblist");
			try
			{
				// The loops below work on this copy of the indices, so they use a fixed set even
				// when JobList is changed or cleared.
				List<int> IndexCopy = new List<int>();

				foreach(int i in JobList)
				{
					IndexCopy.Add(i);
				}

				// A true result is treated as the device being unavailable. Each queued module's
				// pending status and backup and restore flags are reset before returning.
				if(XMLFileUtilities.GetAttachedDrive(ref xMaster, out DestDrive, true))
				{
					WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,-1,  (int)Definitions.Errors.DEVICE_IS_UNAVAILABLE);
					// SET EACH MODULE TO PENDING FALSE, AND DoBackup = FALSE
					// SO SERVICE CONTROL THINKS IT CAN RE-REQUEST BACKUP
					foreach(int i in IndexCopy)
					{
						xStatus.StatusList[i].PendingStatus = Definitions.PendingStatus.None;
						ModuleManagerList[i].DoBackupNow = false;
						ModuleManagerList[i].DoRestoreNow = false;
					}
					return;
				}
				if(DestDrive == null || DestDrive.FileSystem == null || DestDrive.FileSystem == "")
				{
					WriteToLog((int)Definitions.Errors.MSG,MethodBase.GetCurrentMethod().Name+"2",-1,  (int)Definitions.Errors.DEVICE_IS_UNAVAILABLE);
					return;
				}

				ScheduleSettings SchedSettings;
				bool TargetDriveIsFAT;

				try
				{
					// The write test uses the first include of module 0 as its sample path, and
					// builds that path when it is empty. Any exception here, including one caused
					// by an empty module list, ends the run early.
					string TestPath = ModuleManagerList[0].InternalModule.IncludeList[0].LatestDestPath;
					if(TestPath == "")
					{
						TestPath = XMLFileUtilities.GetLatestDestPath(ref xMaster, ModuleManagerList[0].InternalModule.ModuleName, ModuleManagerList[0].InternalModule.IncludeList[0], ref DestDrive, ModuleManagerList[0].InternalModule.SpecialFolder);
					}
					TestPath = WhCopyUtilities.PathGetDirectoryName(TestPath);
					Exception e = new Exception("NULL");
					// The test also fills TargetDriveIsFAT, which is used later for every module.
					if(!WhCopyUtilities.CanWriteToPath(TestPath, XMLMasterFile.GetMasterPath() + "\\alttemp.txt", true, out TargetDriveIsFAT, out e, false))
					{
						FTRACE("Cannot write to Path in ProcessCheckJobList: " + e.Message + ", " + e.StackTrace);
						return;
					}
				} catch
				{
					return;
				}

				XMLFileCountsCollection FileCountsCollection = new XMLFileCountsCollection();
				try
				{
					// A missing counts file starts an empty collection. Each queued module then
					// begins with empty counts carrying its name, which are replaced by the stored
					// entry whose name matches.
					if(XMLFileCountsFile.GetDocument(out FileCountsCollection) == Definitions.ReturnResult.FileNotPresent)
					{
						FileCountsCollection = new XMLFileCountsCollection();
					}

					foreach(int i in IndexCopy)
					{
						ModuleManagerList[i].ModuleFileCounts = new XMLFileCounts();
						ModuleManagerList[i].ModuleFileCounts.ModuleName = ModuleManagerList[i].InternalModule.ModuleName;
						foreach(XMLFileCounts c in FileCountsCollection.Collection)
						{
							if(c.ModuleName == ModuleManagerList[i].InternalModule.ModuleName)
							{
								ModuleManagerList[i].ModuleFileCounts = c;
								break;
							}
						}
					}
				}
				catch(Exception e)
				{
					FTRACE("Exception in saving FileCounts: " + e.Message + ", " + e.StackTrace);
				}

				foreach (int i in IndexCopy)
				{
					// Once BreakJoblist is set, every module's TookCheckYet is reset, including
					// modules outside this run, and no further modules are processed.
					if(BreakJoblist)
					{
						foreach(ModuleManager _ModuleManager in ModuleManagerList)
						{
							_ModuleManager.TookCheckYet = false;
						}
						break;
					}
					if(GetScheduleSettings(ModuleManagerList[i].InternalModule.ModuleName, out SchedSettings))
					{
						// Both AllowAuto and AllowManual must be set for a check to run. If the
						// settings cannot be read, the check goes ahead and only a trace is
						// written.
						if(!(SchedSettings.AllowAuto) || !(SchedSettings.AllowManual))
						{
							FTRACE("Module: " + ModuleManagerList[i].InternalModule.ModuleName + " cannot be checked for changes because permission is denied.");
							continue;
						} else 
						{
							TRACE("Module: " + ModuleManagerList[i].InternalModule.ModuleName + ": Permissions OK");
						}
					} else 
					{
						TRACE("Module: " + ModuleManagerList[i].InternalModule.ModuleName + ": Cannot get permissions");
					}

					bool _ProceedWithCheck = GetUrgency(i);
					if(!(_ProceedWithCheck))
					{
						WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.MSG_NOT_TRIGGERED);
						continue;
					}

					// The || is evaluated before ?:. A FAT file system or a NAS device forces
					// true, and otherwise the write test's TargetDriveIsFAT decides. For example,
					// NTFS on a non-NAS device takes TargetDriveIsFAT.
					ModuleManagerList[i].IsBackupDeviceFAT = DestDrive.FileSystem.StartsWith("FAT") || xMaster.DeviceIsNAS ? true : TargetDriveIsFAT;
					TRACE("Setting Backup Device is FAT = " + ModuleManagerList[i].IsBackupDeviceFAT.ToString());

					foreach(XMLInclude Include in ModuleManagerList[i].InternalModule.IncludeList)
					{
						// Each empty destination path is filled in before the check, so
						// CheckForChanges sees complete include paths.
						if(Include.LatestDestPath == "")
						{
							TRACE("Latest Dest Path is empty");
							Include.LatestDestPath = XMLFileUtilities.GetLatestDestPath(ref xMaster, ModuleManagerList[i].InternalModule.ModuleName, Include, ref DestDrive, ModuleManagerList[i].InternalModule.SpecialFolder);
						} else 
						{
							TRACE("Latest Dest Path = " + Include.LatestDestPath);
						}
					}

					ModuleManagerList[i].UNCBackupPath = xMaster.UNCBackupPath;

					// On a first run there is nothing to compare against, so the change and
					// operation trees are cleared and only a log entry is written.
					if(!ModuleManagerList[i].FirstTime())
					{
						TRACE("Not first time");
						ModuleManagerList[i].CheckForChanges();
					} else 
					{
						TRACE("First time backup");
						if(ModuleManagerList[i].TreeViewChanges != null)
						{
							ModuleManagerList[i].TreeViewChanges.Clear();
						}
						if(ModuleManagerList[i].TreeViewOperations != null)
						{
							ModuleManagerList[i].TreeViewOperations.Clear();
						}
						WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,i,  (int)Definitions.Errors.FIRST);
					}
				}
				// J = JobNumber

				try
				{
					// JobList still holds the queued indices at this point, because it is cleared
					// only in the finally block.
					if(JobList.Count > 0)
					{
						bool _JobListHasContent = false;

						// A stored entry with a matching name gets the module's office, music and
						// picture counts and its FileCount. A module with no stored entry has its
						// own counts object added.
						foreach(int j in IndexCopy)
						{
							_JobListHasContent = false;
							foreach(XMLFileCounts c in FileCountsCollection.Collection)
							{
								if(ModuleManagerList[j].InternalModule.ModuleName == c.ModuleName)
								{
									_JobListHasContent = true;
									c.WordCount = ModuleManagerList[j].ModuleFileCounts.WordCount;
									c.ExcelCount = ModuleManagerList[j].ModuleFileCounts.ExcelCount;
									c.PowerPointCount = ModuleManagerList[j].ModuleFileCounts.PowerPointCount;
									c.MusicCount = ModuleManagerList[j].ModuleFileCounts.MusicCount;
									c.PictureCount = ModuleManagerList[j].ModuleFileCounts.PictureCount;
									c.AllFilesCount = ModuleManagerList[j].FileCount;
									break;
								}
							}
							if(!(_JobListHasContent))
							{
								FileCountsCollection.Collection.Add(ModuleManagerList[j].ModuleFileCounts);
							}
						}

						// Entries whose module name matches no current module are gathered by
						// their index in the collection.
						List<int> PossibleDeletes = new List<int>();
						for(int i=0;i<FileCountsCollection.Collection.Count;i++)
						{
							bool _CheckDelete = false;
							foreach(ModuleManager c in ModuleManagerList)
							{
								if(c.InternalModule.ModuleName == FileCountsCollection.Collection[i].ModuleName)
								{
									_CheckDelete = true;
									break;
								}
							}
							if(!(_CheckDelete))
							{
								PossibleDeletes.Add(i);
							}
						}
						
						foreach(int i in PossibleDeletes)
						{
							FileCountsCollection.Collection.RemoveAt(i);
							break;
						}
						XMLFileCountsFile.SetDocument(FileCountsCollection);
					}
				}
				catch(Exception e)
				{
					FTRACE("Exception in saving FileCounts: " + e.Message + ", " + e.StackTrace);
				}
			} catch (Exception e)
			{
				WriteToLog((int)Definitions.Errors.WARN,MethodBase.GetCurrentMethod().Name,-1,  (int)Definitions.Errors.FAIL_EXCEPTION_PROC_JOBLIST, null, e);
			} 
			finally
			{
				JobList.Clear();
				CheckCachedXMLMaster();
				WriteToLog((int)Definitions.Errors.INFORMATION,MethodBase.GetCurrentMethod().Name,-1,  (int)Definitions.Errors.MSG_COMPLETED_UPDATE);
			}
		}

		/// <summary>
		/// Moves the shadow-copy error log from the root of C: into the master folder. If a copy is
		/// already there and the archive folder exists, that copy is first renamed into the archive
		/// folder with a time stamp in the name.
		/// </summary>
		private void MoveVSSLog()
		{
			try
			{
				string VSSErrorLogFilePath = "C:\\" + Wormhole.Common.Properties.FileNames.Default.VSS_ERRORLOG;
				string VSSErrorLogFilePath2 = Wormhole.Common.WhCopyUtilities.AddFinalSlashToPath(
					Wormhole.Common.XMLMasterFile.GetMasterPath()) + Wormhole.Common.Properties.FileNames.Default.VSS_ERRORLOG;

				if(File.Exists(VSSErrorLogFilePath))
				{
					if(File.Exists(VSSErrorLogFilePath2) && Directory.Exists(Wormhole.Common.WhCopyUtilities.AddFinalSlashToPath(
						Wormhole.Common.XMLMasterFile.GetMasterPath()) + Wormhole.Common.Properties.FileNames.Default.ARCHIVE_DIR))
					{
						// The archived name adds "-" and the time in the form yyyy-MM-dd HH-mm-ss,
						// followed by ".dat".
						File.Move(VSSErrorLogFilePath2, Wormhole.Common.WhCopyUtilities.AddFinalSlashToPath(
							Wormhole.Common.XMLMasterFile.GetMasterPath()) + Wormhole.Common.Properties.FileNames.Default.ARCHIVE_DIR + 
							"\\" + Wormhole.Common.Properties.FileNames.Default.VSS_ERRORLOG + "-" + DateTime.Now.Year.ToString("0000") + "-" + DateTime.Now.Month.ToString("00") +
							"-" + DateTime.Now.Day.ToString("00") + " " + DateTime.Now.Hour.ToString("00") + "-" + DateTime.Now.Minute.ToString("00") + "-" + 
							DateTime.Now.Second.ToString("00") + ".dat");	
					}

					try
					{
						// If the move throws, the log is copied instead. Any other exception is
						// only traced.
						WhCopyUtilities.FileSafeMove(VSSErrorLogFilePath, VSSErrorLogFilePath2);
					} catch
					{
						WhCopyUtilities.FileSafeCopy(VSSErrorLogFilePath, VSSErrorLogFilePath2, "");
					}
				}
			}
			catch(Exception e)
			{
				FTRACE("EXCEPTION: " + e.Message + ", " + e.StackTrace);
			}
		}
	}
}
