/*
 * Holds the output card number that multi-card sends address.
 */
namespace SI.ControllerMode.Cabinet
{
    /// <summary>
    /// 箱体信息
    /// </summary>
    public class CabinetInfo
    {
        public int OutputCardID { get; set; }
    }
}
