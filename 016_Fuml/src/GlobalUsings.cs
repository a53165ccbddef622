global using _BreakKinds = MelveRel.Engine.SchedulingEngine.BreakKinds;
