/*
 * Turns tracked play sessions into CSV text in which each row is one metric and each column is one
 * level session. ParseUploadData keeps only sessions with a usable Level event and groups them by
 * chapter into lists sized by ChapterManager. It then sorts each chapter's list by level and hands
 * the result to WriteOutLine. WriteOutLine walks that same chapter-then-level order once per row,
 * so all rows list sessions in the same column order, and a session missing an event still gets an
 * empty cell. DrawWhiteSpace adds blank separator rows between groups of metrics, and FileName
 * builds the report's name from the session name or the OS user name plus a timestamp.
 */
using UnityEngine;
using System;

public static class ZombieCSVParser
{
	#region Keys for specific events
	/// <summary>
	/// Event keys and field keys matched against the tracker's session data. Several serve as both,
	/// so Level, DeviceType and FPS each name an event and also a value inside that event's data.
	/// Gauge and PlayerHit are prefixes joined with "_" and a zero-based index, giving keys such as
	/// Gauge_0.
	/// </summary>
	public const string kPlaySessionKey = "Play";
	public const string kGuageKey = "Gauge";
	public const string kEndOfGameKey = "EndOfGame";
	public const string kLevelKey = "Level";
		public const string kChapterKey = "Chapter";
	public const string kScoreKey = "Score";
	public const string kRemainWavesKeys = "RemainingWaves";
	public const string kWavesKeys = "Waves";
	public const string kGamePlayIDKeys = "GameID";
	public const string kDeviceModelKey = "DeviceModel";
	public const string kDeviceTypeKey = "DeviceType";
	public const string kDevicePlatformKey = "DevicePlat";
	public const string kComboKey = "Combo";
	public const string kPlayerHitKeys = "PlayerHit";
	public const string kQuantityKeys = "Quantity";
	public const string kMinKey = "Min";
	public const string kMaxKey = "Max";

	public const string kFPSKey = "FPS";
	public const string kFPSHighKey = "FPSHigh";
	public const string kFPSLowKey = "FPSLow";

	public static bool IsSessionEnabled = false;
	/// <summary>
	/// When set to a non-empty string, FileName uses it as the player part of the file name instead
	/// of the operating system user name.
	/// </summary>
	public static string PlayerSessionName = null;
	#endregion

	#region Parsing data events from a single tracker session
	/// <summary>
	/// Builds the name as Zombie_&lt;player&gt;_&lt;timestamp&gt;.csv. Without a session name, the
	/// OS user name is cut at the first underscore, hyphen or space, so a user name of dev-box 2
	/// gives the player part dev.
	/// </summary>
	public static string FileName()
	{
		string playerSesID = PlayerSessionName;

		if(string.IsNullOrEmpty(PlayerSessionName))
		{
			char[] playerNameFilter = {'_', '-', ' '};
			string[] nameArray = Environment.UserName.Split(playerNameFilter);
			if (nameArray.Length == 0)
			{
				playerSesID = Environment.UserName;
			}
			else
			{
				playerSesID = nameArray[0];
			}
		}
		
		return "Zombie_" + playerSesID + "_" + MTools.MTime.ConstantTimeStamp() + ".csv";
	}

	/// <summary>
	/// Returns an empty string when the dictionary is null or no session qualifies; otherwise
	/// returns the full CSV text from WriteOutLine. Every entry in gameSessions is cast to
	/// SessionTracker.Session.
	/// </summary>
	public static string ParseUploadData(MTools.MDictionary gameSessions, SessionTracker tracker)
	{
		string fileOutStr = string.Empty;

		if(null == gameSessions)
			return fileOutStr;

		int i = 0;
		MTools.MArray sortedArray = new MTools.MArray ();
		int nodeCount = 0;
		int count = gameSessions.count ();

		for(i = 0; i < count; ++i)
		{
			SessionTracker.Session session = (SessionTracker.Session)gameSessions.objectAtIndex (i);
			// The session named GameSession is left out, so only level sessions become columns.
			if(session.SessionName == "GameSession")
				continue;

			if(null == session.sessionEvents)
				continue;

			// Testing Level_Play - no chapter, level, or game id, skipping.
			SessionTracker.Session.SessionEvent levelEvent = (SessionTracker.Session.SessionEvent)session.sessionEvents.objectWithKey(kLevelKey);
			// A session qualifies only if its Level event holds chapter, level and game ID
			// strings, and chapter and level parse to non-negative integers. Any failure skips
			// that session rather than ending the report.
			if(null == levelEvent)
				continue;
			string chapterStr = (string)levelEvent.eventData.objectWithKey(kChapterKey);
			string levelStr = (string)levelEvent.eventData.objectWithKey(kLevelKey);
			string gameIDStr = (string)levelEvent.eventData.objectWithKey(kGamePlayIDKeys);
			
			if(null == chapterStr ||
				null == levelStr ||
					null == gameIDStr)
				continue;

			int chapter = 0;
			int level = 0;
			try
			{
				// int.Parse throws for text such as "2a" or for values beyond the int range; the
				// catch turns that into a skip of this session.
				chapter = int.Parse(chapterStr);
				level = int.Parse(levelStr);
			}
			catch
			{
				continue;
			}

			if(chapter < 0 || level <0)
				continue;
                    // Chapter and level are stored as shorts and stay zero-based; WriteOutLine
                    // adds one when printing.
                    SortNodeData node = new SortNodeData();
                    node.chapter = (short)chapter;
                    node.level = (short)level;
                    node.session = session;
                    node.gameID = gameIDStr;
                    sortedArray.addObject(node);
                    nodeCount++;
				
		}

		// From here count is the number of qualifying sessions, not the dictionary size.
		count = nodeCount;

		if( count <= 0 )
			return fileOutStr;

		// One bucket per chapter reported by ChapterManager. The capacity is filled with empty
		// lists so a chapter value can be used directly as a list index. A session's chapter must
		// therefore be below the chapter count for the lookup below to find its bucket.
		MTools.MArray<MTools.MArray> OrganizedSessions = new MTools.MArray<MTools.MArray>(ChapterManager.Instance.GetNumberOfChapters());
		for(i = 0; i < OrganizedSessions.capacity(); ++i)
		{
			OrganizedSessions.addObject(new MTools.MArray());
		}

		for (i = 0; i < count; ++i)
		{
			SortNodeData sessionNode = (SortNodeData)sortedArray.objectAtIndex(i);
			// The zero-based chapter is the bucket index, so a chapter value of 2 lands in the
			// third list.
			MTools.MArray levelList = OrganizedSessions.objectAtIndex(sessionNode.chapter);
			levelList.addObject(sessionNode);
		}

		// Sorts each chapter's list in place by ascending level. For each slot j, the inner loop
		// swaps in any later node with a lower level and keeps sortNode pointing at the node now
		// at j, so j ends up holding the lowest remaining level. Levels 3,1,2 become 1,3,2 after
		// j=0 and 1,2,3 after j=1.
		for (i = 0; i < OrganizedSessions.count(); i++)
		{
			MTools.MArray level = OrganizedSessions.objectAtIndex(i);
			int listCount = level.count();

			for (int j = 0; j < listCount; ++j)
			{
				SortNodeData sortNode = (SortNodeData)level.objectAtIndex(j);
				for (int k = (j + 1); k < listCount; ++k)
				{
					SortNodeData nextSortNode = (SortNodeData)level.objectAtIndex(k);
					if(nextSortNode.level < sortNode.level)
					{
						level.swapObjects(j, k);
						sortNode = nextSortNode;
					}
				}
			}
		}

		fileOutStr = WriteOutLine(OrganizedSessions);
		return fileOutStr;
	}

    /// <summary>
    /// Writes the report one metric per row, and every row repeats the same walk over chapters and
    /// the sessions within them, so column N is the same session in all rows. Each row begins with
    /// its label and a comma, and each value is followed by a comma, so rows end with a trailing
    /// comma. A session lacking the needed event gets a bare comma, keeping later columns aligned.
    /// A present event with a missing field appends null, which string concatenation turns into an
    /// empty cell.
    /// </summary>
    public static string WriteOutLine(MTools.MArray<MTools.MArray> sessionList)
    {
       
		if(null == sessionList)
			return string.Empty;

		string fileOutStr = "Chapter,";
		int chapterCount = sessionList.count();
		// Total number of session columns, used only to size the blank separator rows from
		// DrawWhiteSpace.
		int totalSessionCount = 0;
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();

			if(0 == sessionCount)
				continue;

			totalSessionCount += sessionCount;
		}

		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();

			if(0 == sessionCount)
				continue;

			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				// Chapter and level are written one-based, so a stored chapter of 0 prints as 1.
				fileOutStr += (node.chapter + 1) + ",";
			}
		}
		fileOutStr += "\nLevel,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;
			
			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				fileOutStr += (node.level + 1) + ",";
			}
		}

		fileOutStr += "\nGame ID,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();

			if(0 == sessionCount)
				continue;

			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				fileOutStr += node.gameID + ",";
			}
		}

		// StartTime and EndTime are read from the session itself rather than from an event, so
		// these rows have no empty-cell branch.
		fileOutStr += "\nStartTime,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;

			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				fileOutStr += node.session.StartTime + ",";
			}
		}

		fileOutStr += "\nEndTime,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;

			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				fileOutStr += node.session.EndTime + ",";
			}
		}

		fileOutStr += DrawWhiteSpace(totalSessionCount);

		// All three device rows read from the event stored under the DeviceType key; platform and
		// model are fields of that same event's data.
		fileOutStr += "\nDevice Type,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;

			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				SessionTracker.Session.SessionEvent sessionEvent = 
					(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kDeviceTypeKey);

				if(null == sessionEvent)
				{
					fileOutStr += ",";
					continue;
				}

				string value = (string)sessionEvent.eventData.objectWithKey(kDeviceTypeKey);
				fileOutStr += value + ",";
			}
		}

		fileOutStr += "\nDevice Platform,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;

			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				SessionTracker.Session.SessionEvent sessionEvent = 
					(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kDeviceTypeKey);
				
				if(null == sessionEvent)
				{
					fileOutStr += ",";
					continue;
				}

				string value = (string)sessionEvent.eventData.objectWithKey(kDevicePlatformKey);
				fileOutStr += value + ",";
			}
		}

		fileOutStr += "\nDevice Model,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;

			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				SessionTracker.Session.SessionEvent sessionEvent = 
					(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kDeviceTypeKey);
				
				if(null == sessionEvent)
				{
					fileOutStr += ",";
					continue;
				}

				string value = (string)sessionEvent.eventData.objectWithKey(kDeviceModelKey);
				fileOutStr += value + ",";
			}
		}

		fileOutStr += DrawWhiteSpace(totalSessionCount);


		// All three FPS rows use the event stored under the FPS key, reading its high field, its
		// average (stored under FPS itself) and its low field.
		fileOutStr += "\nFPS High,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;

			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				SessionTracker.Session.SessionEvent sessionEvent = 
					(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kFPSKey);
				
				if(null == sessionEvent)
				{
					fileOutStr += ",";
					continue;
				}

				string value = (string)sessionEvent.eventData.objectWithKey(kFPSHighKey);
				fileOutStr += value + ",";
			}
		}

		fileOutStr += "\nFPS Average,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;

			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				SessionTracker.Session.SessionEvent sessionEvent = 
					(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kFPSKey);
				
				if(null == sessionEvent)
				{
					fileOutStr += ",";
					continue;
				}

				string value = (string)sessionEvent.eventData.objectWithKey(kFPSKey);
				fileOutStr += value + ",";
			}
		}

		fileOutStr += "\nFPS Low,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;

			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				SessionTracker.Session.SessionEvent sessionEvent = 
					(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kFPSKey);
				
				if(null == sessionEvent)
				{
					fileOutStr += ",";
					continue;
				}

				string value = (string)sessionEvent.eventData.objectWithKey(kFPSLowKey);
				fileOutStr += value + ",";
			}
		}
		fileOutStr += DrawWhiteSpace(totalSessionCount);

		// Total combos come from the Quantity field of the Combo event.
		fileOutStr += "\nTotal Combos,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;

			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				SessionTracker.Session.SessionEvent sessionEvent = 
					(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kComboKey);
				
				if(null == sessionEvent)
				{
					fileOutStr += ",";
					continue;
				}
				string value = (string)sessionEvent.eventData.objectWithKey(kQuantityKeys);
				fileOutStr += value + ",";
			}
		}

		// The min and max rows also track the lowest Min and the highest Max across all sessions,
		// and these bound the per-count Combo rows written afterwards. The flags let the first
		// parsed value seed each bound instead of the starting zero.
		int minComboCount = 0;
		int maxComboCount = 0;
		bool hasMinCombo = false;
		bool hasMaxCombo = false;
		fileOutStr += "\nMin Register Combo,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;

			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				SessionTracker.Session.SessionEvent sessionEvent = 
					(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kComboKey);
				
				if(null == sessionEvent)
				{
					fileOutStr += ",";
					continue;

				}
				string value = (string)sessionEvent.eventData.objectWithKey(kMinKey);
				// A missing or non-numeric Min makes int.Parse throw and is left out of the bound,
				// but the raw value is still written to the cell.
				try
				{
					int parsedMin = int.Parse(value);
					minComboCount = hasMinCombo ? Math.Min(minComboCount, parsedMin) : parsedMin;
					hasMinCombo = true;
				}
				catch
				{
				}

				fileOutStr += value + ",";
			}
		}

		fileOutStr += "\nMax Register Combo,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;
			
			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				SessionTracker.Session.SessionEvent sessionEvent = 
					(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kComboKey);
				
				if(null == sessionEvent)
				{
					fileOutStr += ",";
					continue;
				}

				string value = (string)sessionEvent.eventData.objectWithKey(kMaxKey);
				try
				{
					int parsedMax = int.Parse(value);
					maxComboCount = hasMaxCombo ? Math.Max(maxComboCount, parsedMax) : parsedMax;
					hasMaxCombo = true;
				}
				catch
				{
				}

				fileOutStr += value + ",";
			}
		}

		// Writes one row per combo count from the lowest Min to the highest Max, inclusive, each
		// reading the Combo_<n> field. Mins of 2 and 4 with maxes of 5 and 7 give rows Combo 2
		// through Combo 7. If no value parsed, both bounds stay 0 and a single Combo 0 row is
		// written.
		for (int comboCount = minComboCount; comboCount <= maxComboCount; ++comboCount)
		{
			fileOutStr += "\nCombo " + comboCount + ",";
			for (int c = 0; c < chapterCount; ++c)
			{
				MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
				int sessionCount = sessionChapterList.count();
				
				if(0 == sessionCount)
					continue;
				
				for (int i = 0; i < sessionCount; ++i)
				{
					SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
					SessionTracker.Session.SessionEvent sessionEvent = 
						(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kComboKey);
					
					if(null == sessionEvent)
					{
						fileOutStr += ",";
						continue;
					}



					string value = (string)sessionEvent.eventData.objectWithKey("Combo_" + comboCount);

					fileOutStr += value + ",";
				}
			}
		}
		
		fileOutStr += DrawWhiteSpace(totalSessionCount);

		// Score comes from the EndOfGame event.
		fileOutStr += "\nScore,";
		for (int c = 0; c < chapterCount; ++c)
		{
			MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
			int sessionCount = sessionChapterList.count();
			
			if(0 == sessionCount)
				continue;
			
			for (int i = 0; i < sessionCount; ++i)
			{
				SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
				SessionTracker.Session.SessionEvent sessionEvent = 
					(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kEndOfGameKey);
				
				if(null == sessionEvent)
				{
					fileOutStr += ",";
					continue;
				}
				string value = (string)sessionEvent.eventData.objectWithKey(kScoreKey);
				fileOutStr += value + ",";
			}
		}

		fileOutStr += DrawWhiteSpace(totalSessionCount);

		// Five gauge groups read events Gauge_0 to Gauge_4 but label them 1 to 5. Each group
		// writes three rows from the same event: waves used, waves remaining and score.
		for( int g = 0; g < 5 /* Max Guage value */; ++g)
		{
			fileOutStr += "\nGuage " + (g + 1) + ": Wave Used,";
			for (int c = 0; c < chapterCount; ++c)
			{
				MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
				int sessionCount = sessionChapterList.count();
				
				if(0 == sessionCount)
					continue;
				
				for (int i = 0; i < sessionCount; ++i)
				{
					SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
					SessionTracker.Session.SessionEvent sessionEvent = 
						(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kGuageKey + "_" + g);
					
					if(null == sessionEvent)
					{
						fileOutStr += ",";
						continue;
					}
					string value = (string)sessionEvent.eventData.objectWithKey(kWavesKeys);
					fileOutStr += value + ",";
				}
			}
			
			fileOutStr += "\nGuage " + (g + 1) + ": Waves Remaining,";
			for (int c = 0; c < chapterCount; ++c)
			{
				MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
				int sessionCount = sessionChapterList.count();
				
				if(0 == sessionCount)
					continue;
				
				for (int i = 0; i < sessionCount; ++i)
				{
					SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
					SessionTracker.Session.SessionEvent sessionEvent = 
						(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kGuageKey + "_" + g);
					
					if(null == sessionEvent)
					{
						fileOutStr += ",";
						continue;
					}
					string value = (string)sessionEvent.eventData.objectWithKey(kRemainWavesKeys);
					fileOutStr += value + ",";
				}
			}


			fileOutStr += "\nGuage " + (g + 1) + ": Wave Current Score,";
			for (int c = 0; c < chapterCount; ++c)
			{
				MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
				int sessionCount = sessionChapterList.count();
				
				if(0 == sessionCount)
					continue;
				
				for (int i = 0; i < sessionCount; ++i)
				{
					SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
					SessionTracker.Session.SessionEvent sessionEvent = 
						(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kGuageKey + "_" + g);
					
					if(null == sessionEvent)
					{
						fileOutStr += ",";
						continue;
					}
					string value = (string)sessionEvent.eventData.objectWithKey(kScoreKey);
					fileOutStr += value + ",";
				}
			}
		}

		fileOutStr += DrawWhiteSpace(totalSessionCount);

		// Three player hit groups read events PlayerHit_0 to PlayerHit_2, labelled 1 to 3, and
		// each gives a wave row and an amount row.
		for( int g = 0; g < 3 /* Max PlayerHit value */; ++g)
		{

			fileOutStr += "\nPlayer Hit " + (g + 1) + ": Wave,";
			for (int c = 0; c < chapterCount; ++c)
			{
				MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
				int sessionCount = sessionChapterList.count();
				
				if(0 == sessionCount)
					continue;
				
				for (int i = 0; i < sessionCount; ++i)
				{
					SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
					SessionTracker.Session.SessionEvent sessionEvent = 
						(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kPlayerHitKeys + "_" + g);
					
					if(null == sessionEvent)
					{
						fileOutStr += ",";
						continue;
					}
					string value = (string)sessionEvent.eventData.objectWithKey(kWavesKeys);
					fileOutStr += value + ",";
				}
			}
			
			fileOutStr += "\nPlayer Hit " + (g + 1) + ": Amount,";
			for (int c = 0; c < chapterCount; ++c)
			{
				MTools.MArray sessionChapterList = sessionList.objectAtIndex(c);
				int sessionCount = sessionChapterList.count();
				
				if(0 == sessionCount)
					continue;
				
				for (int i = 0; i < sessionCount; ++i)
				{
					SortNodeData node = (SortNodeData)sessionChapterList.objectAtIndex(i);
					SessionTracker.Session.SessionEvent sessionEvent = 
						(SessionTracker.Session.SessionEvent)node.session.sessionEvents.objectWithKey(kPlayerHitKeys + "_" + g);
					
					if(null == sessionEvent)
					{
						fileOutStr += ",";
						continue;
					}
					string value = (string)sessionEvent.eventData.objectWithKey(kQuantityKeys);
					fileOutStr += value + ",";
				}
			}
		}
		
        return fileOutStr;
    }
    
    /// <summary>
    /// Returns a blank separator row: a line break, then nCount + 1 commas, one for the label
    /// column and one per session. For three sessions the result is a newline followed by four
    /// commas.
    /// </summary>
    public static string DrawWhiteSpace(int nCount)
    {
		string newLine = "\n,";
		for( int i = 0; i < nCount ; ++i)
			newLine += ",";
		return newLine;
    }

	#region Sorting node container
	/// <summary>
	/// Holds one qualifying session with the chapter, level and game ID parsed from its Level
	/// event; ParseUploadData builds and sorts these, and WriteOutLine reads them to fill each
	/// column.
	/// </summary>
	public class SortNodeData
	{
		public short chapter = 0;
		public short level = 0;
		public string gameID;
		public SessionTracker.Session session = null;
	}
	#endregion
	#endregion

	
}
