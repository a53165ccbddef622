namespace GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel
{
    /// <summary>Steps of the Gantt chart create wizard.</summary>
    public enum WizardStep
    {
        NameOwning,
        SelectPhases,
        SetStyle,
    }

    /// <summary>Steps of the strategic deployment create wizard.</summary>
    public enum StrategicDeployWizardStep
    {
        NameAndOwner,
        ActualStrategicPhase,
        StartDate,
        EndDate,
        SelectCapability,
        ActualResponseResource,
    }

    /// <summary>Steps of the UAF table create wizard.</summary>
    public enum UAFTableWizardStep
    {
        NameAndOwner,
        SelectResource,
        ActualStrategicPhase,
    }

    /// <summary>Steps of the actual resource deployment wizard.</summary>
    public enum ActualResourceWizardStep
    {
        ActualResource,
        DeployDate,
        NotUsedDate,
    }
}
