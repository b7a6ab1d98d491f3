// Stand-in for the project's stored procedures of work planning that write a plan and tell whether it clashes with
// another, read plans by their work source or document with the work's code and name, and read a document's work sources
// by its flows (not available): part of the in-memory database (MemoryDatabase.cs, answered as the computed procedures of
// MemoryDatabase.Computed.cs are), written from their callers in src/Contact (WorkPlanUpdate, WorkPlanCollection) and
// src/Doc (FlowWork, FlowWorkCollection, FlowWorkSourceCollection).
using System;
using System.Collections.Generic;
using System.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        /// <summary>
        /// A work requirement, its plan and a document's work line are one row of WorkPlan (IDWorkPlan, IDWorkRequirement,
        /// IDWorkSource, Code, Name, DateTimeFrom, DateTimeTill, IDState; a line also IDFlow, IDDoc); a plan whose IDState is
        /// below zero is deleted (WorkPlanUpdate's SELECT: IDState &gt; -1). Work sources are the rows of WorkSourceX (ID,
        /// IDBranch, IDWorkSourceType), their types the tree of WorkSourceTypeX.
        /// </summary>
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> WorkPlanProcedures =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pWorkRequirementPlan_IU", (db, map) => db.WritePlan(map) },
                { "pFlowWorkPlan_IU", (db, map) => db.WritePlan(map) },
                { "pWorkPlan_S", (db, map) => db.SourcePlans(map) },
                { "pFlowWorkPlan_S", (db, map) => WithWork(db.Select("WorkPlan", map, null).Where(Live)) },
                { "pFlowWorkSource_S", (db, map) => db.DocWorkSources(map) },
            };

        private static bool Live(Dictionary<string, object> plan) => Holds(Cell(plan, "IDState"), ">", -1);

        /// <summary>
        /// pWorkRequirementPlan_IU / pFlowWorkPlan_IU: writes the plan's row as an insert or update does (sent without a state,
        /// a new plan is live, 0, and a stored one keeps its state); HasConflict: the plan is live and another live plan of the
        /// same work source overlaps its time.
        /// </summary>
        private List<Dictionary<string, object>> WritePlan(DataMap map)
        {
            if (IsEmpty(Value(map, "IDState")))
            {
                map["IDState"] = RowsOf("WorkPlan").Where(p => Same(Cell(p, "IDWorkPlan"), Value(map, "IDWorkPlan"))).Select(p => Cell(p, "IDState")).FirstOrDefault() ?? 0;
            }
            Write("WorkPlan", "IU", map);
            Dictionary<string, object> plan = RowsOf("WorkPlan").First(p => Same(Cell(p, "IDWorkPlan"), Value(map, "IDWorkPlan")));
            bool conflict = Live(plan) && RowsOf("WorkPlan").Any(p => p != plan && Live(p) && Same(Cell(p, "IDWorkSource"), Cell(plan, "IDWorkSource"))
                && Holds(Cell(p, "DateTimeFrom"), "<", Cell(plan, "DateTimeTill")) && Holds(Cell(plan, "DateTimeFrom"), "<", Cell(p, "DateTimeTill")));
            return new List<Dictionary<string, object>> { new Dictionary<string, object>(plan, Names) { ["HasConflict"] = conflict } };
        }

        /// <summary>
        /// pWorkPlan_S: the live plans of the work sources of the branch (IDBranch, which is the owner's) whose type is
        /// IDWorkSourceType or below it.
        /// </summary>
        private List<Dictionary<string, object>> SourcePlans(DataMap map)
        {
            var types = new List<object> { Value(map, "IDWorkSourceType") };
            for (int i = 0; i < types.Count; i++) types.AddRange(RowsOf("WorkSourceTypeX").Where(t => Same(Cell(t, "IDParent"), types[i])).Select(t => Cell(t, "ID")));
            List<object> sources = RowsOf("WorkSourceX").Where(s => Same(Cell(s, "IDBranch"), Value(map, "IDBranch")) && types.Any(t => Same(Cell(s, "IDWorkSourceType"), t)))
                .Select(s => Cell(s, "ID")).ToList();
            return WithWork(RowsOf("WorkPlan").Where(p => Live(p) && sources.Any(s => Same(Cell(p, "IDWorkSource"), s))));
        }

        /// <summary>The plans with their Code and Name as WorkCode and WorkName (pWorkPlan_S, pFlowWorkPlan_S: the document's live lines).</summary>
        private static List<Dictionary<string, object>> WithWork(IEnumerable<Dictionary<string, object>> plans)
        {
            return plans.Select(p => new Dictionary<string, object>(p, Names) { ["WorkCode"] = Cell(p, "Code"), ["WorkName"] = Cell(p, "Name") }).ToList();
        }

        /// <summary>pFlowWorkSource_S: the work sources of the document's flows (the IDFlow of every row of that IDDoc).</summary>
        private List<Dictionary<string, object>> DocWorkSources(DataMap map)
        {
            List<object> flows = _tables.Values.SelectMany(rows => rows).Where(r => Cell(r, "IDFlow") != null && Same(Cell(r, "IDDoc"), Value(map, "IDDoc")))
                .Select(r => Cell(r, "IDFlow")).ToList();
            return RowsOf("FlowWorkSource").Where(s => flows.Any(f => Same(Cell(s, "IDFlow"), f))).ToList();
        }
    }
}
