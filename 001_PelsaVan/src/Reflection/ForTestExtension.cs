using System;




namespace PelsaVan.Reflection
{
    /// <summary>
    /// To specify testing method explicitly, add this attribute.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public class ForTestSuiteAttribute : Attribute
    {
    }



    /// <summary>
    /// To specify sample code explicitly, add this attribute.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class SampleCodeAttribute : ForTestSuiteAttribute
    {
    }



    /// <summary>
    /// To specify testing method explicitly, add this attribute.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public class TestAttribute : ForTestSuiteAttribute
    {
    }





    #region Classified Test Attribute





    /// <summary>
    /// To specify console user interface testing method explicitly, add this attribute.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class CuiTestAttribute : TestAttribute
    {
    }



    /// <summary>
    /// To specify graphical user interface testing method explicitly, add this attribute.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class GuiTestAttribute : TestAttribute
    {
    }



    /// <summary>
    /// To specify automatic testing method explicitly, add this attribute.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class AutoTestAttribute : TestAttribute
    {
    }



    /// <summary>
    /// To specify be test run highest priority method explicitly, add this attribute.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PriorTestAttribute : TestAttribute
    {
    }



    /// <summary>
    /// To specify benchmark test method explicitly, add this attribute.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PerformanceTestAttribute : TestAttribute
    {
    }

    #endregion





    /// <summary>
    /// To specify 32 bit mode explicitly, add this attribute.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class OnlyIn32BitAttribute : Attribute
    {
    }
}
