/*
 * Extra data explaining a route recommendation. The counts are nullable so they can be left unset
 * apart from zero, and Challenge describes a linked challenge.
 */
using Sydenor.Backend.Api;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Info;

namespace Sydenor.Backend.Route.Recommendation
{
    public class RecommendationAttributesData
    {
        public int? UsersCount;
        public int? FriendsCount;
        
        public RecommendationChallengeAttributeData Challenge;
    }

    public class RecommendationChallengeAttributeData
    {
        public int ChallengeId;
        public string ChallengeName;
        public string ChallengeDetailUrl;
        public string ChallengeLogoUrl;
    }
}
