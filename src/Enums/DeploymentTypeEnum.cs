/*
 * Deployment stages numbered from None at zero up to Release at six.
 */
namespace QuadaRo.Update.Enums
{
    public enum DeploymentTypeEnum
    {
        None = 0,

        EngineeringRelease = 1,

        QA = 2,

        Alpha = 3,

        Beta = 4,

        ReleaseCandidate = 5,

        Release = 6,
    }
}
