/*
 * Maps each call to one POST route of the controller's self-test API through HttpHelper; card
 * requests use their own card routes.
 */
using SI.ControllerNetworkLayer;

namespace SI.ControllerMode.XxController
{
    /// <summary>
    /// MX 控制器自测接口：写返回控制器是否接受，读返回 base64 数据或 null
    /// </summary>
    public class XxControllerSelfTestToolController
    {
        /// <summary>
        /// Any 2xx answer, even one with an empty body, counts as written; refusal, timeout or a
        /// non-2xx status gives false.
        /// </summary>
        public bool WriteV1(string ip, SelfTestWriteRequestV1 request, int timeout)
        {
            return HttpHelper.Send(HttpMethod.Post, ip, "api/v1/selftest/write", request, timeout) != null;
        }

        public bool WriteCardV1(string ip, SelfTestWriteRequestCard request, int timeout)
        {
            return HttpHelper.Send(HttpMethod.Post, ip, "api/v1/selftest/card/write", request, timeout) != null;
        }

        /// <summary>
        /// An empty body comes back as "" rather than null, so callers such as PollingScannerLogic
        /// treat it as an answer.
        /// </summary>
        public string GetV1(string ip, SelfTestReadRequestV1 request, int timeout)
        {
            return HttpHelper.Send(HttpMethod.Post, ip, "api/v1/selftest/read", request, timeout);
        }

        public string GetCardV1(string ip, SelfTestReadRequestCard request, int timeout)
        {
            return HttpHelper.Send(HttpMethod.Post, ip, "api/v1/selftest/card/read", request, timeout);
        }
    }
}
