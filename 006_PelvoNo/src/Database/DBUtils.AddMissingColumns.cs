/*
 * Runs a one-pass schema upgrade through this DBUtils instance. It mixes column checks and adds
 * (HasColumn, AddColumn), resizes (GetColumnSize, AlterColumnSize), definition rewrites driven by
 * IsColumnNullable and ModifyColumn, and index work (HasIndex, DeleteTableIndex, AddIndex). It
 * also runs ExecuteSql statements tied to newly added columns. Most steps are gated on
 * returnValue, so one failed step turns every later gated step into a skip. A check result equal
 * to that step's embedded value ends the method at once. b_ret tracks whether particular columns
 * were created in this call and, together with returnValue, enables six closing statements. Table
 * names, column names, definitions and SQL text all come from StringResources, and every threshold
 * and flag comes from EmbeddedData.
 */
using System.Data;
using Support;

namespace PelvoNo.Database
{
	/// <summary>
	/// Utility functions for interacting with the database
	/// </summary>
    public partial class DBUtils
    {
        /// <summary>
        /// Add any missing database columns
        /// </summary>
        public bool AddMissingColumns()
        {
            // Brings the schema forward in one pass. It adds missing columns and indexes, drops
            // one index, widens short columns, rewrites column definitions that are not current,
            // and runs data statements tied to newly added columns. Each column and index step
            // checks first and acts only when needed, so a repeated call skips what is already in
            // place. If IsConnected reports no connection, nothing is checked and the starting
            // value read from embedded data is returned.
            bool returnValue = EmbeddedData.ReadInt32(13056) != 0;

            // Only this test decides whether any schema work happens. A passing test does not
            // guarantee that later calls succeed, which is why every step still checks its own
            // result.
            if (TestDBConn())
            {
                // b_ret starts from embedded data and is reassigned only where certain columns are
                // newly added. Together with returnValue, it decides whether the six closing
                // statements near the end run.
                bool b_ret = EmbeddedData.ReadInt32(13060) != 0;

                // Every column step follows this pattern. A result of 0 from GetColumnName means
                // the column is absent, so it is added. A result equal to the embedded value in
                // the else-if ends the method at once with the flag read beside it, skipping every
                // later step. Any other result leaves the column as it is.
                int nReturn = HasColumn(StringResources.ReadString(23545), StringResources.ReadString(29346));
                // This first step is not combined with returnValue, so it runs whatever the
                // embedded starting value was.
                if (nReturn == 0)
                {
                    // A column that already exists leaves returnValue at its earlier value. On a
                    // database that already has this column, the chain continues only if the
                    // embedded starting value was true.
                    returnValue = AddColumn(StringResources.ReadString(23545), StringResources.ReadString(29346), StringResources.ReadString(29363), StringResources.ReadString(29370));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13064))
                {
                    // Returning here means none of the later tables, lengths, indexes or closing
                    // statements are touched in this call.
                    return EmbeddedData.ReadInt32(13068) != 0;
                }

                // When returnValue is already false, the && stops before GetColumnName runs.
                // nReturn then keeps the previous step's value, and the else-if below tests that
                // older value. Every later step built this way behaves the same.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23545), StringResources.ReadString(29383))) == 0)
                {
                    // 29402 is the definition that most of the steps below share. The other
                    // definitions appear only where a step names them, such as 29363 here in the
                    // first step and later for 29531.
                    returnValue = AddColumn(StringResources.ReadString(23545), StringResources.ReadString(29383), StringResources.ReadString(29402), StringResources.ReadString(29411));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13072))
                {
                    // Each early return reads its own flag from embedded data, so different steps
                    // can end the method with different results. Look each one up per step rather
                    // than assuming they are equal.
                    return EmbeddedData.ReadInt32(13076) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23545), StringResources.ReadString(29432))) == 0)
                {
                    // From this step on, each AddColumn passes the column from the step before as
                    // its last argument. Inserting or reordering a step therefore means updating
                    // that argument in the step that follows.
                    returnValue = AddColumn(StringResources.ReadString(23545), StringResources.ReadString(29432), StringResources.ReadString(29402), StringResources.ReadString(29383));
                    // AddColumn can fail, so returnValue is checked again. A failed add leaves
                    // b_ret untouched and, since returnValue is now false, also skips every later
                    // gated step.
                    if (returnValue)
                    {
                        // This reassignment happens only in the call that creates this column. It
                        // is one of five such places, and the last one reached decides b_ret for
                        // the closing statements.
                        b_ret = EmbeddedData.ReadInt32(13080) != 0;
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13084))
                {
                    return EmbeddedData.ReadInt32(13088) != 0;
                }

                // 29449, 29466 and 29493 all reuse the 29402 definition. When all three are absent
                // they are added in that order, each naming the one added just before it.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23545), StringResources.ReadString(29449))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23545), StringResources.ReadString(29449), StringResources.ReadString(29402), StringResources.ReadString(29432));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13092))
                {
                    return EmbeddedData.ReadInt32(13096) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23545), StringResources.ReadString(29466))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23545), StringResources.ReadString(29466), StringResources.ReadString(29402), StringResources.ReadString(29449));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13100))
                {
                    return EmbeddedData.ReadInt32(13104) != 0;
                }

                // 29493 is the second column in this table that reassigns b_ret once it is added.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23545), StringResources.ReadString(29493))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23545), StringResources.ReadString(29493), StringResources.ReadString(29402), StringResources.ReadString(29466));
                    if (returnValue)
                    {
                        // If 29432 and 29493 are both added in the same call, b_ret ends with the
                        // value read here rather than the one read for 29432, because this
                        // assignment comes later and overwrites it.
                        b_ret = EmbeddedData.ReadInt32(13108) != 0;
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13112))
                {
                    return EmbeddedData.ReadInt32(13116) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23545), StringResources.ReadString(29518))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23545), StringResources.ReadString(29518), StringResources.ReadString(29402), StringResources.ReadString(29493));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13120))
                {
                    return EmbeddedData.ReadInt32(13124) != 0;
                }

                // 29531 goes back to the 29363 definition used by the first column, while its
                // neighbours keep 29402.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23545), StringResources.ReadString(29531))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23545), StringResources.ReadString(29531), StringResources.ReadString(29363), StringResources.ReadString(29518));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13128))
                {
                    return EmbeddedData.ReadInt32(13132) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23545), StringResources.ReadString(29556))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23545), StringResources.ReadString(29556), StringResources.ReadString(29402), StringResources.ReadString(29531));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13136))
                {
                    return EmbeddedData.ReadInt32(13140) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23545), StringResources.ReadString(29575))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23545), StringResources.ReadString(29575), StringResources.ReadString(29402), StringResources.ReadString(29556));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13144))
                {
                    return EmbeddedData.ReadInt32(13148) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23545), StringResources.ReadString(29594))) == 0)
                {
                    // This add ends the chain for this table and is the last place that reassigns
                    // b_ret from this table's columns.
                    returnValue = AddColumn(StringResources.ReadString(23545), StringResources.ReadString(29594), StringResources.ReadString(29611), "");
                    if (returnValue)
                    {
                        // A call that adds this last column of 23545 takes b_ret from here, unless
                        // a later tracked add in 23558 overwrites it.
                        b_ret = EmbeddedData.ReadInt32(13152) != 0;
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13156))
                {
                    return EmbeddedData.ReadInt32(13160) != 0;
                }

                // The chain from the table above is repeated for a second table, starting again
                // after the 29383 column and keeping the same order.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23558), StringResources.ReadString(29432))) == 0)
                {
                    // 23558 is not checked for 29346 or 29383. Its chain still names 29383 as the
                    // predecessor, even though this method never adds 29383 to this table.
                    returnValue = AddColumn(StringResources.ReadString(23558), StringResources.ReadString(29432), StringResources.ReadString(29402), StringResources.ReadString(29383));
                    if (returnValue)
                    {
                        // A database that already has every 23545 column but lacks 29432 in 23558
                        // gets b_ret from here. If 29493 is also missing in this table, the value
                        // assigned for that column replaces it.
                        b_ret = EmbeddedData.ReadInt32(13164) != 0;
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13168))
                {
                    return EmbeddedData.ReadInt32(13172) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23558), StringResources.ReadString(29449))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23558), StringResources.ReadString(29449), StringResources.ReadString(29402), StringResources.ReadString(29432));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13176))
                {
                    return EmbeddedData.ReadInt32(13180) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23558), StringResources.ReadString(29466))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23558), StringResources.ReadString(29466), StringResources.ReadString(29402), StringResources.ReadString(29449));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13184))
                {
                    return EmbeddedData.ReadInt32(13188) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23558), StringResources.ReadString(29493))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23558), StringResources.ReadString(29493), StringResources.ReadString(29402), StringResources.ReadString(29466));
                    if (returnValue)
                    {
                        // This is the last place where b_ret changes. Every step after it leaves
                        // b_ret as it stands.
                        b_ret = EmbeddedData.ReadInt32(13192) != 0;
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13196))
                {
                    return EmbeddedData.ReadInt32(13200) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23558), StringResources.ReadString(29518))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23558), StringResources.ReadString(29518), StringResources.ReadString(29402), StringResources.ReadString(29493));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13204))
                {
                    return EmbeddedData.ReadInt32(13208) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23558), StringResources.ReadString(29531))) == 0)
                {
                    // As in 23545, 29531 is the one column in this table with the 29363
                    // definition.
                    returnValue = AddColumn(StringResources.ReadString(23558), StringResources.ReadString(29531), StringResources.ReadString(29363), StringResources.ReadString(29518));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13212))
                {
                    return EmbeddedData.ReadInt32(13216) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23558), StringResources.ReadString(29556))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23558), StringResources.ReadString(29556), StringResources.ReadString(29402), StringResources.ReadString(29531));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13220))
                {
                    return EmbeddedData.ReadInt32(13224) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(23558), StringResources.ReadString(29575))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(23558), StringResources.ReadString(29575), StringResources.ReadString(29402), StringResources.ReadString(29556));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13228))
                {
                    return EmbeddedData.ReadInt32(13232) != 0;
                }

                // This table has a different column list and order from the tables above. The
                // chaining through the last argument still holds, so each step names the column
                // added just before it.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2383), StringResources.ReadString(29432))) == 0)
                {
                    // 2383 starts with 29432 naming 29411, as 23545 did with 29383. Its chain then
                    // runs through 29672 and takes 29556 and 29575 before 29449 and 29466.
                    returnValue = AddColumn(StringResources.ReadString(2383), StringResources.ReadString(29432), StringResources.ReadString(29402), StringResources.ReadString(29411));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13236))
                {
                    return EmbeddedData.ReadInt32(13240) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2383), StringResources.ReadString(29672))) == 0)
                {
                    // 29672 is added only to 2383 and 2396, between 29432 and 29556.
                    returnValue = AddColumn(StringResources.ReadString(2383), StringResources.ReadString(29672), StringResources.ReadString(29402), StringResources.ReadString(29432));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13244))
                {
                    return EmbeddedData.ReadInt32(13248) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2383), StringResources.ReadString(29556))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2383), StringResources.ReadString(29556), StringResources.ReadString(29402), StringResources.ReadString(29672));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13252))
                {
                    return EmbeddedData.ReadInt32(13256) != 0;
                }

                // This step alone has no early-return branch, so any nonzero result for 29575
                // simply leaves the column in place. With returnValue still true, the next step's
                // HasColumn replaces nReturn before its else-if is tested.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2383), StringResources.ReadString(29575))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2383), StringResources.ReadString(29575), StringResources.ReadString(29402), StringResources.ReadString(29556));
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2383), StringResources.ReadString(29449))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2383), StringResources.ReadString(29449), StringResources.ReadString(29402), StringResources.ReadString(29575));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13260))
                {
                    return EmbeddedData.ReadInt32(13264) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2383), StringResources.ReadString(29466))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2383), StringResources.ReadString(29466), StringResources.ReadString(29402), StringResources.ReadString(29449));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13268))
                {
                    return EmbeddedData.ReadInt32(13272) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2383), StringResources.ReadString(29699))) == 0)
                {
                    // 29699 closes the chain for 2383. In 2347, 2362, 2307 and 2324 the same
                    // column comes right after 29432 instead.
                    returnValue = AddColumn(StringResources.ReadString(2383), StringResources.ReadString(29699), StringResources.ReadString(29402), StringResources.ReadString(29466));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13276))
                {
                    return EmbeddedData.ReadInt32(13280) != 0;
                }

                // The next table repeats the same sequence as the previous one, in the same order
                // and with the same last arguments.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2396), StringResources.ReadString(29432))) == 0)
                {
                    // 2396 gets exactly the column names, definitions and predecessors of 2383.
                    // Unlike 2383, every step here, 29575 included, has an early-return branch.
                    returnValue = AddColumn(StringResources.ReadString(2396), StringResources.ReadString(29432), StringResources.ReadString(29402), StringResources.ReadString(29411));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13284))
                {
                    return EmbeddedData.ReadInt32(13288) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2396), StringResources.ReadString(29672))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2396), StringResources.ReadString(29672), StringResources.ReadString(29402), StringResources.ReadString(29432));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13292))
                {
                    return EmbeddedData.ReadInt32(13296) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2396), StringResources.ReadString(29556))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2396), StringResources.ReadString(29556), StringResources.ReadString(29402), StringResources.ReadString(29672));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13300))
                {
                    return EmbeddedData.ReadInt32(13304) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2396), StringResources.ReadString(29575))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2396), StringResources.ReadString(29575), StringResources.ReadString(29402), StringResources.ReadString(29556));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13308))
                {
                    return EmbeddedData.ReadInt32(13312) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2396), StringResources.ReadString(29449))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2396), StringResources.ReadString(29449), StringResources.ReadString(29402), StringResources.ReadString(29575));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13316))
                {
                    return EmbeddedData.ReadInt32(13320) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2396), StringResources.ReadString(29466))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2396), StringResources.ReadString(29466), StringResources.ReadString(29402), StringResources.ReadString(29449));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13324))
                {
                    return EmbeddedData.ReadInt32(13328) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2396), StringResources.ReadString(29699))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2396), StringResources.ReadString(29699), StringResources.ReadString(29402), StringResources.ReadString(29466));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13332))
                {
                    return EmbeddedData.ReadInt32(13336) != 0;
                }

                // The first step here uses its own definition and last argument. The chain of last
                // arguments restarts with the step that follows.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2347), StringResources.ReadString(14877))) == 0)
                {
                    // 14877 uses the 29728 definition and names 3721 as its predecessor, a column
                    // this method never adds. 2362 repeats the same pair.
                    returnValue = AddColumn(StringResources.ReadString(2347), StringResources.ReadString(14877), StringResources.ReadString(29728), StringResources.ReadString(3721));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13340))
                {
                    return EmbeddedData.ReadInt32(13344) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2347), StringResources.ReadString(29432))) == 0)
                {
                    // 29432 names 29411 again, so the chain restarts at the same point as in
                    // 23545, 2383 and 2396.
                    returnValue = AddColumn(StringResources.ReadString(2347), StringResources.ReadString(29432), StringResources.ReadString(29402), StringResources.ReadString(29411));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13348))
                {
                    return EmbeddedData.ReadInt32(13352) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2347), StringResources.ReadString(29699))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2347), StringResources.ReadString(29699), StringResources.ReadString(29402), StringResources.ReadString(29432));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13356))
                {
                    return EmbeddedData.ReadInt32(13360) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2347), StringResources.ReadString(29751))) == 0)
                {
                    // 29751 is the column that carries a follow-up statement in 2347. 2362 runs a
                    // different statement for the same column.
                    returnValue = AddColumn(StringResources.ReadString(2347), StringResources.ReadString(29751), StringResources.ReadString(29402), StringResources.ReadString(29699));
                    if (returnValue)
                    {
                        // This statement runs only in the call that adds the column, and its
                        // result is not assigned to returnValue. Once the column exists, later
                        // calls skip this branch, so the statement is not tried again.
                        ExecuteSql(StringResources.ReadString(29776));
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13364))
                {
                    return EmbeddedData.ReadInt32(13368) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2347), StringResources.ReadString(29942))) == 0)
                {
                    // 29942 and 29996 take the 29971 definition, which no other column in this
                    // table uses.
                    returnValue = AddColumn(StringResources.ReadString(2347), StringResources.ReadString(29942), StringResources.ReadString(29971), StringResources.ReadString(29751));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13372))
                {
                    return EmbeddedData.ReadInt32(13376) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2347), StringResources.ReadString(29996))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2347), StringResources.ReadString(29996), StringResources.ReadString(29971), StringResources.ReadString(29942));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13380))
                {
                    return EmbeddedData.ReadInt32(13384) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2347), StringResources.ReadString(29575))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2347), StringResources.ReadString(29575), StringResources.ReadString(29402), StringResources.ReadString(29996));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13388))
                {
                    return EmbeddedData.ReadInt32(13392) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2347), StringResources.ReadString(30037))) == 0)
                {
                    // 30037 sits between 29575 and 29466 in this chain and so names 29575.
                    returnValue = AddColumn(StringResources.ReadString(2347), StringResources.ReadString(30037), StringResources.ReadString(29402), StringResources.ReadString(29575));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13396))
                {
                    return EmbeddedData.ReadInt32(13400) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2347), StringResources.ReadString(29466))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2347), StringResources.ReadString(29466), StringResources.ReadString(29402), StringResources.ReadString(30037));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13404))
                {
                    return EmbeddedData.ReadInt32(13408) != 0;
                }

                // This resize runs whether or not returnValue is still true, and its outcome does
                // not change returnValue. The column is resized only when its length differs from
                // one embedded value and is below another, so a column already long enough is left
                // alone.
                int nRetVal = GetColumnSize(StringResources.ReadString(2347), StringResources.ReadString(3679));
                if (nRetVal != EmbeddedData.ReadInt32(13412) && nRetVal < EmbeddedData.ReadInt32(13416))
                {
                    // The result of AddColumnSize is discarded here. While the reported size stays
                    // below the limit, a resize that did not take effect is tried again on every
                    // later call.
                    AlterColumnSize(StringResources.ReadString(2347), StringResources.ReadString(3679), EmbeddedData.ReadInt32(13420));
                }

                // The second table of this pair repeats the steps above, including a follow-up
                // statement that runs only when 29751 is newly added.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2362), StringResources.ReadString(14877))) == 0)
                {
                    // 2362 matches 2347 column for column, from 14877 through 29466, including the
                    // 29971 definition for 29942 and 29996.
                    returnValue = AddColumn(StringResources.ReadString(2362), StringResources.ReadString(14877), StringResources.ReadString(29728), StringResources.ReadString(3721));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13424))
                {
                    return EmbeddedData.ReadInt32(13428) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2362), StringResources.ReadString(29432))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2362), StringResources.ReadString(29432), StringResources.ReadString(29402), StringResources.ReadString(29411));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13432))
                {
                    return EmbeddedData.ReadInt32(13436) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2362), StringResources.ReadString(29699))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2362), StringResources.ReadString(29699), StringResources.ReadString(29402), StringResources.ReadString(29432));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13440))
                {
                    return EmbeddedData.ReadInt32(13444) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2362), StringResources.ReadString(29751))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2362), StringResources.ReadString(29751), StringResources.ReadString(29402), StringResources.ReadString(29699));
                    if (returnValue)
                    {
                        // This statement is not the one run for 2347 after the same column, so
                        // each table gets its own follow-up even though the column and definition
                        // match.
                        ExecuteSql(StringResources.ReadString(30072));
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13448))
                {
                    return EmbeddedData.ReadInt32(13452) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2362), StringResources.ReadString(29942))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2362), StringResources.ReadString(29942), StringResources.ReadString(29971), StringResources.ReadString(29751));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13456))
                {
                    return EmbeddedData.ReadInt32(13460) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2362), StringResources.ReadString(29996))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2362), StringResources.ReadString(29996), StringResources.ReadString(29971), StringResources.ReadString(29942));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13464))
                {
                    return EmbeddedData.ReadInt32(13468) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2362), StringResources.ReadString(29575))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2362), StringResources.ReadString(29575), StringResources.ReadString(29402), StringResources.ReadString(29996));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13472))
                {
                    return EmbeddedData.ReadInt32(13476) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2362), StringResources.ReadString(30037))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2362), StringResources.ReadString(30037), StringResources.ReadString(29402), StringResources.ReadString(29575));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13480))
                {
                    return EmbeddedData.ReadInt32(13484) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2362), StringResources.ReadString(29466))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2362), StringResources.ReadString(29466), StringResources.ReadString(29402), StringResources.ReadString(30037));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13488))
                {
                    return EmbeddedData.ReadInt32(13492) != 0;
                }

                // This is the same conditional resize as above, applied to the second table of the
                // pair, and again its result does not feed returnValue.
                nRetVal = GetColumnSize(StringResources.ReadString(2362), StringResources.ReadString(3679));
                if (nRetVal != EmbeddedData.ReadInt32(13496) && nRetVal < EmbeddedData.ReadInt32(13500))
                {
                    // As with 2347, a resize that did not take effect is not reported and is tried
                    // again on the next call.
                    AlterColumnSize(StringResources.ReadString(2362), StringResources.ReadString(3679), EmbeddedData.ReadInt32(13504));
                }

                // In this table the 29432 column follows 30286 instead of 29411. Four of its
                // columns carry follow-up statements that run only in the call that adds them, and
                // their results are not assigned to returnValue.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2307), StringResources.ReadString(30244))) == 0)
                {
                    // 30244 and 30286 have definitions, 30263 and 30303, that appear only in this
                    // table and in 2324.
                    returnValue = AddColumn(StringResources.ReadString(2307), StringResources.ReadString(30244), StringResources.ReadString(30263), StringResources.ReadString(29411));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13508))
                {
                    return EmbeddedData.ReadInt32(13512) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2307), StringResources.ReadString(30286))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2307), StringResources.ReadString(30286), StringResources.ReadString(30303), StringResources.ReadString(30244));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13516))
                {
                    return EmbeddedData.ReadInt32(13520) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2307), StringResources.ReadString(29432))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2307), StringResources.ReadString(29432), StringResources.ReadString(29402), StringResources.ReadString(30286));
                    if (returnValue)
                    {
                        // This follow-up runs once, when 29432 is created in 2307. If it fails,
                        // returnValue stays true and the following steps continue as normal.
                        ExecuteSql(StringResources.ReadString(30326));
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13524))
                {
                    return EmbeddedData.ReadInt32(13528) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2307), StringResources.ReadString(29699))) == 0)
                {
                    // 29699 follows 29432 here as well, and the chain goes on with 29751.
                    returnValue = AddColumn(StringResources.ReadString(2307), StringResources.ReadString(29699), StringResources.ReadString(29402), StringResources.ReadString(29432));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13532))
                {
                    return EmbeddedData.ReadInt32(13536) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2307), StringResources.ReadString(29751))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2307), StringResources.ReadString(29751), StringResources.ReadString(29402), StringResources.ReadString(29699));
                    if (returnValue)
                    {
                        // Each follow-up is tied to a single add. If the column is added but this
                        // statement does not complete, the next call finds the column present and
                        // does not run the statement again.
                        ExecuteSql(StringResources.ReadString(30478));
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13540))
                {
                    return EmbeddedData.ReadInt32(13544) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2307), StringResources.ReadString(30037))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2307), StringResources.ReadString(30037), StringResources.ReadString(29402), StringResources.ReadString(29751));
                    if (returnValue)
                    {
                        // 29575 is not checked in this table, so 30037 names 29751 as its
                        // predecessor rather than 29575.
                        ExecuteSql(StringResources.ReadString(30646));
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13548))
                {
                    return EmbeddedData.ReadInt32(13552) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2307), StringResources.ReadString(29466))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2307), StringResources.ReadString(29466), StringResources.ReadString(29402), StringResources.ReadString(30037));
                    if (returnValue)
                    {
                        // This is the last of the four follow-ups for 2307. The next step moves on
                        // to 2324.
                        ExecuteSql(StringResources.ReadString(30834));
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13556))
                {
                    return EmbeddedData.ReadInt32(13560) != 0;
                }

                // The next table mirrors the previous one step for step, each add with its own
                // follow-up statement.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2324), StringResources.ReadString(30244))) == 0)
                {
                    // 2324 uses the same columns, definitions and predecessors as 2307. Only the
                    // four follow-up statements differ.
                    returnValue = AddColumn(StringResources.ReadString(2324), StringResources.ReadString(30244), StringResources.ReadString(30263), StringResources.ReadString(29411));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13564))
                {
                    return EmbeddedData.ReadInt32(13568) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2324), StringResources.ReadString(30286))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2324), StringResources.ReadString(30286), StringResources.ReadString(30303), StringResources.ReadString(30244));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13572))
                {
                    return EmbeddedData.ReadInt32(13576) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2324), StringResources.ReadString(29432))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2324), StringResources.ReadString(29432), StringResources.ReadString(29402), StringResources.ReadString(30286));
                    if (returnValue)
                    {
                        // This follow-up belongs to 2324's 29432 add. Like those in 2307, its
                        // result is not kept.
                        ExecuteSql(StringResources.ReadString(31006));
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13580))
                {
                    return EmbeddedData.ReadInt32(13584) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2324), StringResources.ReadString(29699))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2324), StringResources.ReadString(29699), StringResources.ReadString(29402), StringResources.ReadString(29432));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13588))
                {
                    return EmbeddedData.ReadInt32(13592) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2324), StringResources.ReadString(29751))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2324), StringResources.ReadString(29751), StringResources.ReadString(29402), StringResources.ReadString(29699));
                    if (returnValue)
                    {
                        ExecuteSql(StringResources.ReadString(31164));
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13596))
                {
                    return EmbeddedData.ReadInt32(13600) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2324), StringResources.ReadString(30037))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2324), StringResources.ReadString(30037), StringResources.ReadString(29402), StringResources.ReadString(29751));
                    if (returnValue)
                    {
                        ExecuteSql(StringResources.ReadString(31338));
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13604))
                {
                    return EmbeddedData.ReadInt32(13608) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2324), StringResources.ReadString(29466))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2324), StringResources.ReadString(29466), StringResources.ReadString(29402), StringResources.ReadString(30037));
                    if (returnValue)
                    {
                        // This follow-up closes 2324's chain. After it come the two query-gated
                        // steps for 31710.
                        ExecuteSql(StringResources.ReadString(31532));
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13612))
                {
                    return EmbeddedData.ReadInt32(13616) != 0;
                }

                // dataSet is shared by the two query steps below. Only the count returned by
                // ExecuteQuery decides whether the follow-up statement runs.
                DataSet dataSet;
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2307), StringResources.ReadString(31710))) == 0)
                {
                    // 31710 names 30286 as its predecessor, not 29466, the last column added
                    // above. It does not continue the chain from the step before.
                    returnValue = AddColumn(StringResources.ReadString(2307), StringResources.ReadString(31710), StringResources.ReadString(31735), StringResources.ReadString(30286));
                    // The follow-up runs only when the newly added column's query count is above
                    // the embedded threshold. Unlike the follow-ups above, its result is assigned
                    // to returnValue, so a failure here stops the gated steps after it.
                    if (returnValue && GetSelectTableFromDB(StringResources.ReadString(31862), out dataSet) > EmbeddedData.ReadInt32(13620))
                    {
                        // dataSet is only the out target of GetSelectTableFromDB. Its contents are
                        // never read in this method.
                        returnValue = ExecuteSql(StringResources.ReadString(32016));
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13624))
                {
                    return EmbeddedData.ReadInt32(13628) != 0;
                }

                // This is the same add-and-conditional-update as above, applied to the second
                // table of the pair.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(2324), StringResources.ReadString(31710))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(2324), StringResources.ReadString(31710), StringResources.ReadString(31735), StringResources.ReadString(30286));
                    // The count query and the update both differ from those used for 2307, so each
                    // table is counted and updated on its own.
                    if (returnValue && GetSelectTableFromDB(StringResources.ReadString(32230), out dataSet) > EmbeddedData.ReadInt32(13632))
                    {
                        returnValue = ExecuteSql(StringResources.ReadString(32390));
                    }
                }
                else if (nReturn == EmbeddedData.ReadInt32(13636))
                {
                    return EmbeddedData.ReadInt32(13640) != 0;
                }

                // & evaluates both bools without short-circuiting, and since neither side has side
                // effects the outcome matches &&. The six statements run in order, each only after
                // the one before succeeded, so the first failure skips the rest and becomes the
                // result.
                if (returnValue & b_ret)
                {
                    // On a later call where every tracked column already exists, b_ret keeps its
                    // embedded starting value. Whether these six statements run again then depends
                    // only on that value and on returnValue.
                    returnValue = ExecuteSql(StringResources.ReadString(32610));
                    if (returnValue)
                    {
                        returnValue = ExecuteSql(StringResources.ReadString(32790));
                    }
                    if (returnValue)
                    {
                        returnValue = ExecuteSql(StringResources.ReadString(33000));
                    }
                    if (returnValue)
                    {
                        returnValue = ExecuteSql(StringResources.ReadString(33204));
                    }
                    if (returnValue)
                    {
                        returnValue = ExecuteSql(StringResources.ReadString(33390));
                    }
                    if (returnValue)
                    {
                        // A failure in any statement leaves the ones before it applied, and
                        // nothing here undoes them.
                        returnValue = ExecuteSql(StringResources.ReadString(33606));
                    }
                }

                // Reached whether or not the closing statements ran, provided returnValue is still
                // true. A failure among them skips both optional-table blocks.
                if (returnValue)
                {
                    // This table is touched only when TableExists reports more than the embedded
                    // value. Otherwise the block is skipped and returnValue is unchanged.
                    if ((nReturn = HasTable(StringResources.ReadString(33816))) > EmbeddedData.ReadInt32(13644))
                    {
                        // This step is not combined with returnValue, which is known to be true
                        // here because of the enclosing check.
                        if ((nReturn = HasColumn(StringResources.ReadString(33816), StringResources.ReadString(33843))) == 0)
                        {
                            // 33843 uses the common 29402 definition and names 33860 as its
                            // predecessor.
                            returnValue = AddColumn(StringResources.ReadString(33816), StringResources.ReadString(33843), StringResources.ReadString(29402), StringResources.ReadString(33860));
                        }
                        else if (nReturn == EmbeddedData.ReadInt32(13648))
                        {
                            return EmbeddedData.ReadInt32(13652) != 0;
                        }
                    }
                }

                if (returnValue)
                {
                    // This table is also optional and is checked the same way before any of its
                    // columns are examined.
                    if ((nReturn = HasTable(StringResources.ReadString(33875))) > EmbeddedData.ReadInt32(13656))
                    {
                        // The three column checks in this block are not gated on returnValue. Each
                        // AddColumn overwrites it, so the block's result is that of the last add
                        // that ran.
                        if ((nReturn = HasColumn(StringResources.ReadString(33875), StringResources.ReadString(30286))) == 0)
                        {
                            // 30286 gets a different definition here, 33908, than the 30303 it
                            // gets in 2307 and 2324.
                            returnValue = AddColumn(StringResources.ReadString(33875), StringResources.ReadString(30286), StringResources.ReadString(33908), StringResources.ReadString(30244));
                        }
                        else if (nReturn == EmbeddedData.ReadInt32(13660))
                        {
                            return EmbeddedData.ReadInt32(13664) != 0;
                        }

                        if ((nReturn = HasColumn(StringResources.ReadString(33875), StringResources.ReadString(26782))) == 0)
                        {
                            // 26782 uses 33931 and names 33938, neither of which appears elsewhere
                            // in this method.
                            returnValue = AddColumn(StringResources.ReadString(33875), StringResources.ReadString(26782), StringResources.ReadString(33931), StringResources.ReadString(33938));
                        }
                        else if (nReturn == EmbeddedData.ReadInt32(13668))
                        {
                            return EmbeddedData.ReadInt32(13672) != 0;
                        }

                        if ((nReturn = HasColumn(StringResources.ReadString(33875), StringResources.ReadString(26401))) == 0)
                        {
                            // 26401 names 30286, which the first step of this block may have just
                            // added.
                            returnValue = AddColumn(StringResources.ReadString(33875), StringResources.ReadString(26401), StringResources.ReadString(33959), StringResources.ReadString(30286));
                        }
                        else if (nReturn == EmbeddedData.ReadInt32(13676))
                        {
                            return EmbeddedData.ReadInt32(13680) != 0;
                        }

                        // Definitions are rewritten only when IsColumnCurrent reports a mismatch,
                        // and ModifyColumn results do not feed returnValue. 30286 is added above
                        // before it is checked here, so the add must stay ahead of this step.
                        if (!IsColumnNullable(StringResources.ReadString(33875), StringResources.ReadString(30244)))
                        {
                            // When IsColumnNullable reports false, 30244 is redefined with 29728,
                            // the same definition 14877 gets in 2347 and 2362.
                            ModifyColumn(StringResources.ReadString(33875), StringResources.ReadString(30244), StringResources.ReadString(29728));
                        }

                        if (!IsColumnNullable(StringResources.ReadString(33875), StringResources.ReadString(30286)))
                        {
                            // A 30286 added above with 33908 that still reports false is redefined
                            // at once with 33976.
                            ModifyColumn(StringResources.ReadString(33875), StringResources.ReadString(30286), StringResources.ReadString(33976));
                        }
                    }
                }

                // This table is not checked with TableExists first. Its two columns use the usual
                // add-or-return pattern.
                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(33999), StringResources.ReadString(34008))) == 0)
                {
                    // 33999 is reached only while returnValue is true, so a failed add in the
                    // optional blocks skips both of its columns.
                    returnValue = AddColumn(StringResources.ReadString(33999), StringResources.ReadString(34008), StringResources.ReadString(34023), StringResources.ReadString(34046));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13684))
                {
                    return EmbeddedData.ReadInt32(13688) != 0;
                }

                if (returnValue && (nReturn = HasColumn(StringResources.ReadString(33999), StringResources.ReadString(34063))) == 0)
                {
                    returnValue = AddColumn(StringResources.ReadString(33999), StringResources.ReadString(34063), StringResources.ReadString(34076), StringResources.ReadString(34099));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13692))
                {
                    return EmbeddedData.ReadInt32(13696) != 0;
                }

                // The sense here is reversed from the index steps below. This index is dropped
                // when IndexExists reports more than the embedded value, while those create an
                // index only when IndexExists returns 0.
                if (returnValue && (nReturn = HasIndex(StringResources.ReadString(2307), StringResources.ReadString(34108))) > EmbeddedData.ReadInt32(13700))
                {
                    // The result of DeleteTableIndex replaces returnValue. A failed drop therefore
                    // skips the whole resize-and-index block below.
                    returnValue = DeleteTableIndex(StringResources.ReadString(2307), StringResources.ReadString(34108));
                }
                else if (nReturn == EmbeddedData.ReadInt32(13704))
                {
                    return EmbeddedData.ReadInt32(13708) != 0;
                }

                // Inside this block the resize results are assigned to returnValue. A failed
                // resize therefore stops the column and index steps that follow it.
                if (returnValue)
                {
                    // Each column here has its own embedded limits. 34152 is checked against 13712
                    // and 13716 and set to 13720, and 34197 against 13724 and 13728 and set to
                    // 13732.
                    nRetVal = GetColumnSize(StringResources.ReadString(34135), StringResources.ReadString(34152));
                    if (nRetVal != EmbeddedData.ReadInt32(13712) && nRetVal < EmbeddedData.ReadInt32(13716))
                    {
                        returnValue = AlterColumnSize(StringResources.ReadString(34135), StringResources.ReadString(34152), EmbeddedData.ReadInt32(13720));
                    }

                    if (returnValue)
                    {
                        // The second column is resized only if the first resize succeeded or was
                        // not needed.
                        nRetVal = GetColumnSize(StringResources.ReadString(34135), StringResources.ReadString(34197));
                        if (nRetVal != EmbeddedData.ReadInt32(13724) && nRetVal < EmbeddedData.ReadInt32(13728))
                        {
                            returnValue = AlterColumnSize(StringResources.ReadString(34135), StringResources.ReadString(34197), EmbeddedData.ReadInt32(13732));
                        }
                    }

                    if (returnValue && (nReturn = HasColumn(StringResources.ReadString(34135), StringResources.ReadString(34252))) == 0)
                    {
                        // 34252 is added only after both resizes have either succeeded or been
                        // skipped as unneeded.
                        returnValue = AddColumn(StringResources.ReadString(34135), StringResources.ReadString(34252), StringResources.ReadString(34269), StringResources.ReadString(34294));
                    }
                    else if (nReturn == EmbeddedData.ReadInt32(13736))
                    {
                        return EmbeddedData.ReadInt32(13740) != 0;
                    }

                    // Each index is created only when IndexExists returns 0. A result equal to the
                    // embedded value ends the method as with the column steps.
                    if (returnValue && (nReturn = HasIndex(StringResources.ReadString(34135), StringResources.ReadString(34319))) == 0)
                    {
                        // Indexes are created in the order listed, and a failed AddIndex skips
                        // every index after it. On the next call, creation resumes at the first
                        // index that is still missing.
                        returnValue = AddIndex(StringResources.ReadString(34135), StringResources.ReadString(34319), StringResources.ReadString(34374));
                    }
                    else if (nReturn == EmbeddedData.ReadInt32(13744))
                    {
                        return EmbeddedData.ReadInt32(13748) != 0;
                    }

                    if (returnValue && (nReturn = HasIndex(StringResources.ReadString(34135), StringResources.ReadString(34465))) == 0)
                    {
                        returnValue = AddIndex(StringResources.ReadString(34135), StringResources.ReadString(34465), StringResources.ReadString(34508));
                    }
                    else if (nReturn == EmbeddedData.ReadInt32(13752))
                    {
                        return EmbeddedData.ReadInt32(13756) != 0;
                    }

                    if (returnValue && (nReturn = HasIndex(StringResources.ReadString(34135), StringResources.ReadString(34569))) == 0)
                    {
                        returnValue = AddIndex(StringResources.ReadString(34135), StringResources.ReadString(34569), StringResources.ReadString(34628));
                    }
                    else if (nReturn == EmbeddedData.ReadInt32(13760))
                    {
                        return EmbeddedData.ReadInt32(13764) != 0;
                    }

                    if (returnValue && (nReturn = HasIndex(StringResources.ReadString(34135), StringResources.ReadString(34709))) == 0)
                    {
                        returnValue = AddIndex(StringResources.ReadString(34135), StringResources.ReadString(34709), StringResources.ReadString(34766));
                    }
                    else if (nReturn == EmbeddedData.ReadInt32(13768))
                    {
                        return EmbeddedData.ReadInt32(13772) != 0;
                    }

                    if (returnValue && (nReturn = HasIndex(StringResources.ReadString(34135), StringResources.ReadString(34875))) == 0)
                    {
                        // This is the last step that can change returnValue. Its result, or the
                        // latest one before it, is what the method returns.
                        returnValue = AddIndex(StringResources.ReadString(34135), StringResources.ReadString(34875), StringResources.ReadString(34946));
                    }
                    else if (nReturn == EmbeddedData.ReadInt32(13776))
                    {
                        return EmbeddedData.ReadInt32(13780) != 0;
                    }
                }
            }

            // This is reached only when no step hit an early-return value. It holds the result of
            // the last step that assigned returnValue, or the starting value when not connected.
            return returnValue;
        }

    }
}
