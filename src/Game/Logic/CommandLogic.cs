/*
 * Carries the player's orders through three stages on a Command. Init checks whether the order can
 * be given from the current city and fills order-specific fields such as NeedArmy,
 * NeedGeneralFilter, CurrentGeneral or TargetEquipmentType. Prepare works out costs and builds the
 * confirmation Description. Perform applies the order through CityLogic, GeneralLogic,
 * KingdomLogic or BattleLogic and writes ResultDescription. Rejections are raised as
 * GameException. The Performed flag and Result let the search and alliance orders run Perform
 * twice, and the game play's CommandCount is charged on each pass that finishes without an
 * exception, except the second pass of those two orders.
 */
using System;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public static class CommandLogic
    {
        /// <summary>
        /// Validation entry point: it throws GameException for an order that cannot be given here,
        /// and otherwise leaves order-specific setup on the command for Prepare and Perform. Orders
        /// without a case pass through unchanged.
        /// </summary>
        public static void Init(this Command command)
        {
            _init(command);
        }

        /// <summary>
        /// Does nothing once Performed is true, so a repeated call cannot apply an order twice;
        /// _perform clears the flag itself for orders that need a second confirmation pass.
        /// </summary>
        public static void Perform(this Command command)
        {
            if (command.Performed == false)
            {
                _perform(command);
            }
        }

        /// <summary>
        /// Must follow Init and the player's choice of generals, targets and amounts, because
        /// several cases read CurrentGeneral, TargetGenerals, TargetCity, TargetEquipment or the
        /// Need* values.
        /// </summary>
        public static void Prepare(this Command command)
        {
            _prepare(command);
        }

        static void _init(Command command)
        {
            switch (command.Order.Id)
            {
                case GameOrder.ORDER_DEVELOP_FARM:
                case GameOrder.ORDER_DEVELOP_COMMERCE:
                case GameOrder.ORDER_DEVELOP_POPULATION:
                case GameOrder.ORDER_ANTI_DISASTER:
                    // The four development orders share one case. Each cap check is tied to its
                    // own order id, so only the matching cap applies, while the gold floor of 26
                    // applies to all four. Example: a farm order in a city with Farm 999 fails
                    // even with plenty of gold, but a commerce order there passes if Commerce is
                    // below 999 and Gold is at least 26.
                    if (command.CurrentCity.Farm >= 999 && command.Order.Id == GameOrder.ORDER_DEVELOP_FARM)
                    {
                        throw new GameException("该城市的农业已经无法发展");
                    }
                    if (command.CurrentCity.Commerce >= 999 && command.Order.Id == GameOrder.ORDER_DEVELOP_COMMERCE)
                    {
                        throw new GameException("该城市的商业已经无法发展");
                    }
                    if (command.CurrentCity.AntiDisaster >= 99 && command.Order.Id == GameOrder.ORDER_ANTI_DISASTER)
                    {
                        throw new GameException("该城市的防灾已经无法发展");
                    }
                    if (command.CurrentCity.Population >= 999900 && command.Order.Id == GameOrder.ORDER_DEVELOP_POPULATION)
                    {
                        throw new GameException("该城市的人口已经无法增加");
                    }
                    if (command.CurrentCity.Gold < 26)
                    {
                        throw new GameException("本城金钱不足,无法进行相关开发");
                    }
                    break;
                case GameOrder.ORDER_ATTACK:
                    // The order needs at least one connected city whose KingdomId differs from
                    // this city's; otherwise it is refused.
                    if (command.CurrentCity.GetConnectedCities().Where(c => c.KingdomId != command.CurrentCity.KingdomId).Count() == 0)
                    {
                        throw new GameException("该城市不接壤任何敌方势力");
                    }
                    break;
                case GameOrder.ORDER_RECRUIT_ARMY:
                    // Below 20 gold the planned army is 0 rather than an error, and Prepare and
                    // Perform then use their zero-army messages. From 20 gold upward,
                    // City_RecruitArmy sizes the army from the city's whole gold.
                    if (command.CurrentCity.Gold < 20)
                    {
                        command.NeedArmy = 0;
                    }
                    else
                    {
                        command.NeedArmy = CoreMethod.City_RecruitArmy(command.CurrentCity.Gold);
                    }
                    break;
                case GameOrder.ORDER_ATTORNEY:
                    // Refused in the king's own city and in a city with exactly one general;
                    // otherwise the WithoutLeader filter is stored for choosing the replacement.
                    if (command.CurrentCity.LeaderId == command.CurrentCity.GetKingdom().KingGeneralId)
                    {
                        throw new GameException("君主所在的城市不能任命太守");
                    }
                    if (command.CurrentCity.GetGenerals().Length == 1)
                    {
                        throw new GameException("只有一个武将的城市不能替换太守");
                    }
                    command.NeedGeneralFilter = GeneralFilter.WithoutLeader;
                    break;
                case GameOrder.ORDER_GIVE_PEOPLE:
                    if (command.CurrentCity.Rule >= 99)
                    {
                        throw new GameException("该城市民忠已经最高");
                    }
                    // Refused only when both gold and food are zero or less, so either resource
                    // alone is enough to proceed.
                    if (command.CurrentCity.Gold <= 0 && command.CurrentCity.Food <= 0)
                    {
                        throw new GameException("该城市没有足够的资源开仓济民");
                    }
                    break;
                case GameOrder.ORDER_STUDY:
                    // Fails when no general in the city passes IntelligenceCanStudy, and the same
                    // filter is stored for the later choice of general.
                    if (GeneralLogic.FilterGenerals(command.CurrentCity.GetGenerals(), GeneralFilter.IntelligenceCanStudy).Count() == 0)
                    {
                        throw new GameException("该城市的武将已经无法进修了");
                    }
                    command.NeedGeneralFilter = GeneralFilter.IntelligenceCanStudy;
                    break;
                case GameOrder.ORDER_CURE:
                    // The cure fee is fixed here in Init, unlike the study fee, which depends on
                    // the chosen general and is computed in Prepare. For ORDER_CURE, Prepare only
                    // displays this NeedGold.
                    command.NeedGold = CoreMethod.General_CureFee();
                    if (command.CurrentCity.Gold < command.NeedGold)
                    {
                        throw new GameException("该城市没有足够的费用治疗武将");
                    }
                    if (GeneralLogic.FilterGenerals(command.CurrentCity.GetGenerals(), GeneralFilter.Wounded).Count() == 0)
                    {
                        throw new GameException("该城市的武将没有受伤的武将");
                    }
                    command.NeedGeneralFilter = GeneralFilter.Wounded;
                    break;
                case GameOrder.ORDER_HISTORY://26
                    // Init sets CurrentGeneral to the player kingdom's king for this order.
                    command.CurrentGeneral = GameData.GetGamePlay().PlayerKingdom.GetKing();
                    break;
                case GameOrder.ORDER_REWARD_GOLD://27
                case GameOrder.ORDER_REWARD_TREASURE://28
                    // Both reward orders require a general that passes LoyalCanReward; each then
                    // checks only its own resource, gold or treasure.
                    if (GeneralLogic.FilterGenerals(command.CurrentCity.GetGenerals(), GeneralFilter.LoyalCanReward).Count() == 0)
                    {
                        throw new GameException("该城市的武将都非常忠诚");
                    }
                    if (command.Order.Id == GameOrder.ORDER_REWARD_GOLD && command.CurrentCity.Gold <= 0)
                    {
                        throw new GameException("该城市没有足够的金进行赏赐");
                    }
                    if (command.Order.Id == GameOrder.ORDER_REWARD_TREASURE && command.CurrentCity.Treasure <= 0)
                    {
                        throw new GameException("该城市没有足够的宝进行赏赐");
                    }
                    command.NeedGeneralFilter = GeneralFilter.LoyalCanReward;
                    break;
                case GameOrder.ORDER_FOOD_GOLD:
                    if (command.CurrentCity.Food <= 0)
                    {
                        throw new GameException("该城市无米可换");
                    }
                    break;
                case GameOrder.ORDER_GOLD_FOOD:
                    if (command.CurrentCity.Gold <= 0)
                    {
                        throw new GameException("该城市无金可换");
                    }
                    break;
                case GameOrder.ORDER_SELL_TREASURE:
                    if (command.CurrentCity.Treasure <= 0)
                    {
                        throw new GameException("该城市无宝可换");
                    }
                    break;
                case GameOrder.ORDER_BUY_EQUIPMENT_BLADE:
                    // Only the equipment type is recorded here; Prepare and Perform read
                    // TargetEquipment, which must be chosen from this type in between.
                    command.TargetEquipmentType = EquipmentType.Blade;
                    break;
                case GameOrder.ORDER_BUY_EQUIPMENT_SWORD:
                    command.TargetEquipmentType = EquipmentType.Sword;
                    break;
                case GameOrder.ORDER_BUY_EQUIPMENT_SPEAR:
                    command.TargetEquipmentType = EquipmentType.Spear;
                    break;
                case GameOrder.ORDER_BUY_EQUIPMENT_ARMOR:
                    command.TargetEquipmentType = EquipmentType.Armor;
                    break;
                case GameOrder.ORDER_PURGE:
                    // The city's leader becomes CurrentGeneral, whom Perform names in its result
                    // message.
                    command.CurrentGeneral = command.CurrentCity.GetLeader();
                    break;
            }
        }

        static private void _prepare(Command command)
        {
            switch (command.Order.Id)
            {
                case GameOrder.ORDER_DEVELOP_FARM:
                    // The development fee depends on the acting general, so CurrentGeneral must be
                    // set before Prepare.
                    command.NeedGold = CoreMethod.City_DevelopmentFee(command.CurrentGeneral);
                    command.Description = string.Format("让我来带领民众*开*垦荒地吧(德:{0}),需要消耗{1}金?", GameUI.FormatPropertyForMessage(command.CurrentGeneral.Morality), GameUI.FormatDanger(command.NeedGold));
                    break;
                case GameOrder.ORDER_DEVELOP_COMMERCE:
                    command.NeedGold = CoreMethod.City_DevelopmentFee(command.CurrentGeneral);
                    command.Description = string.Format("让我来带领民众发展*商*业吧(德:{0}),需要消耗{1}金?", GameUI.FormatPropertyForMessage(command.CurrentGeneral.Morality), GameUI.FormatDanger(command.NeedGold));
                    break;
                case GameOrder.ORDER_ANTI_DISASTER:
                    command.NeedGold = CoreMethod.City_DevelopmentFee(command.CurrentGeneral);
                    command.Description = string.Format("让我来带领民众修葺*防*灾设施吧?(德:{0}),需要消耗{1}金?", GameUI.FormatPropertyForMessage(command.CurrentGeneral.Morality), GameUI.FormatDanger(command.NeedGold));
                    break;
                case GameOrder.ORDER_DEVELOP_POPULATION:
                    command.NeedGold = CoreMethod.City_DevelopmentFee(command.CurrentGeneral);
                    command.Description = string.Format("让我来开发城市,提高*人*口吧(德:{0}),需要消耗{1}金?", GameUI.FormatPropertyForMessage(command.CurrentGeneral.Morality), GameUI.FormatDanger(command.NeedGold));
                    break;
                case GameOrder.ORDER_SEARCH:
                    // A non-null Result means Perform has already searched. The recruitment prompt
                    // it wrote into Description is then kept, and only the command-book line below
                    // is appended.
                    if (command.Result == null)
                    {
                        command.Description = string.Format("是否由我去当地搜索下,看看有没有*金,*米,*宝或者*人*才(德:{0},智:{1})?", GameUI.FormatPropertyForMessage(command.CurrentGeneral.Morality), GameUI.FormatPropertyForMessage(command.CurrentGeneral.Intelligence));
                    }
                    break;
                case GameOrder.ORDER_ATTACK:
                    command.Description = string.Format("是否确认由{0}带领的武将{1}人,携带{2}石米和{3}两金,出征{4}?", GameUI.FormatSuccess(command.CurrentGeneral.Name), GameUI.FormatSuccess(command.TargetGenerals.Length), GameUI.FormatSuccess(command.NeedFood), GameUI.FormatSuccess(command.NeedGold), GameUI.FormatSuccess(command.TargetCity.Name));
                    break;
                case GameOrder.ORDER_RECRUIT_ARMY:
                    // Integer division: 103 soldiers cost 20 gold, and 4 soldiers cost 0.
                    command.NeedGold = command.NeedArmy / 5;
                    command.Description = command.NeedArmy > 0 ? string.Format("共需花费{0}招募{1}士兵,是否确认?", GameUI.FormatSuccess(command.NeedGold), GameUI.FormatSuccess(command.NeedArmy)) : "不招募士兵,仅仅进行兵力的调整,是否继续?";
                    break;
                case GameOrder.ORDER_SPY:
                    command.Description = "是否开始调查所有敌方城市的情报?";
                    break;
                case GameOrder.ORDER_ATTORNEY:
                    command.Description = string.Format("任命我为本城的*太*守吗?(忠:{0})", GameUI.FormatPropertyForMessage(command.CurrentGeneral.Loyal));
                    break;
                case GameOrder.ORDER_MOVE_GENERAL:
                    // Reads TargetGenerals[0], so at least one general must be selected before
                    // Prepare.
                    command.Description = string.Format("是否从{0}调派{1}等{2}员武将到{3}?", GameUI.FormatSuccess(command.CurrentCity.Name), GameUI.FormatSuccess(command.TargetGenerals[0].Name), GameUI.FormatSuccess(command.TargetGenerals.Length), GameUI.FormatSuccess(command.TargetCity.Name));
                    // When every general in the city is being moved out, a warning line is added
                    // to the prompt.
                    if (command.CurrentCity.GetGenerals().Length == command.TargetGenerals.Length)
                    {
                        command.Description += "\n" + GameUI.FormatDanger("是否确认放弃" + command.CurrentCity.Name + "和其所有的资源?");
                    }
                    break;
                case GameOrder.ORDER_DELIVERY:
                    // This CityResource is built only to format the three amounts in the prompt;
                    // Perform rebuilds it for the actual delivery.
                    CityResource resources = new CityResource() { Food = command.NeedFood, Gold = command.NeedGold, Treasure = command.NeedTreasure };
                    command.Description = string.Format("是否确认运送{0}到{1}", GameUI.FormatSuccess(resources), GameUI.FormatSuccess(command.TargetCity.Name));
                    break;
                case GameOrder.ORDER_GIVE_PEOPLE:
                    CityResource cr = new CityResource() { Food = command.NeedFood, Gold = command.NeedGold };
                    // Init checked only the city's stock; this throws when the chosen food and
                    // gold amounts make IsNothing true.
                    if (cr.IsNothing())
                    {
                        throw new GameException("你没有选择任何资源!");
                    }
                    command.Description = string.Format("是否确认以{0}分发给{1}的百姓?", GameUI.FormatSuccess(cr), GameUI.FormatSuccess(command.CurrentCity.Name));
                    break;
                case GameOrder.ORDER_STUDY:
                    // The study fee depends on the chosen general, so it can be checked against
                    // city gold only here, after that choice.
                    command.NeedGold = CoreMethod.General_StudyFee(command.CurrentGeneral);
                    if (command.CurrentCity.Gold < command.NeedGold)
                    {
                        throw new GameException("该城市无法支付学习费用");
                    }
                    command.Description = string.Format("是否确认花费{0}两金让{1}去学院读书?", GameUI.FormatDanger(command.NeedGold), GameUI.FormatSuccess(command.CurrentGeneral.Name));
                    break;
                case GameOrder.ORDER_CURE://19
                    command.Description = string.Format("是否确认花费{0}两金让{1}去医院疗伤?", GameUI.FormatDanger(command.NeedGold), GameUI.FormatSuccess(command.CurrentGeneral.Name));
                    break;
                case GameOrder.ORDER_ASK_FOR_ALLY:
                    command.Description = string.Format("是否确认由我出使{0},和对方达成同盟协议?", GameUI.FormatSuccess(command.TargetKingdom.Name));
                    break;
                case GameOrder.ORDER_SOW_DISCORD:
                case GameOrder.ORDER_INSTIGATE_DEFECTION:
                    // A king is refused as the target of either order.
                    if (command.TargetGeneral.IsKing)
                    {
                        throw new GameException("君主不能被笼络或离间!");
                    }
                    command.Description = string.Format("是否确认派人{0}{1}的{2}?", command.Order.Name, GameUI.FormatSuccess(command.TargetCity.Name), GameUI.FormatSuccess(command.TargetGeneral.Name));
                    break;
                case GameOrder.ORDER_HISTORY:
                    command.Description = "是否在史册上记录下我的历史?";
                    break;
                case GameOrder.ORDER_REWARD_GOLD:
                    command.Description = string.Format("是否确认以{0}两金赏赐我?", GameUI.FormatDanger(command.NeedGold));
                    break;
                case GameOrder.ORDER_REWARD_TREASURE:
                    command.Description = string.Format("是否确认以{0}个宝赏赐我?", GameUI.FormatDanger(command.NeedTreasure));
                    break;
                case GameOrder.ORDER_FOOD_GOLD:
                    command.Description = string.Format("是否确认以{0}石米换取金?", GameUI.FormatDanger(command.NeedFood));
                    break;
                case GameOrder.ORDER_GOLD_FOOD:
                    command.Description = string.Format("是否确认以{0}两金换取米?", GameUI.FormatDanger(command.NeedGold));
                    break;
                case GameOrder.ORDER_SELL_TREASURE:
                    command.Description = string.Format("是否确认以{0}个宝换取金?", GameUI.FormatDanger(command.NeedTreasure));
                    break;
                case GameOrder.ORDER_BUY_EQUIPMENT_BLADE:
                case GameOrder.ORDER_BUY_EQUIPMENT_SWORD:
                case GameOrder.ORDER_BUY_EQUIPMENT_SPEAR:
                case GameOrder.ORDER_BUY_EQUIPMENT_ARMOR:
                    // The price is checked against city gold here, once TargetEquipment has been
                    // chosen; Init set only the type.
                    if (command.CurrentCity.Gold < command.TargetEquipment.PlayerPrice)
                    {
                        throw new GameException("该城市无法支付购置费用");
                    }
                    command.Description = string.Format("是否确认花费{0}两金购置装备{1}?", GameUI.FormatDanger(command.TargetEquipment.PlayerPrice), GameUI.FormatSuccess(command.TargetEquipment.Name));
                    break;
                case GameOrder.ORDER_PURGE:
                    command.Description = string.Format("是否委任我来执行{0}本月的内政管理?", GameUI.FormatSuccess(command.CurrentCity.Name));
                    break;
            }

            // Runs for every order, including those without a case above, so the Description
            // always ends with the command-book line. For orders without a case, the line is
            // appended to whatever Description already holds.
            if (command.Order.NeedCommand > 0)
            {
                command.Description += "\n该命令需要消耗" + GameUI.FormatDanger(command.Order.NeedCommand) + "命令书";
            }
            else
            {
                command.Description += "\n该命令*不*消*耗命令书.";
            }
        }

        private static void _perform(Command command)
        {
            // Cleared only by the second pass of search and alliance orders, so that CommandCount
            // is charged at the end only on the pass that does not clear it.
            bool backCommand = true;
            // Set before the switch so the order counts as done even if a case throws later. Only
            // the first search pass and an accepted alliance request set it back to false.
            command.Performed = true;
            General g = command.CurrentGeneral;
            GameOrder o = command.Order;
            City c = command.CurrentCity;
            GamePlay p = GameData.GetGamePlay();
            switch (command.Order.Id)
            {
                case GameOrder.ORDER_DEVELOP_FARM:
                case GameOrder.ORDER_DEVELOP_COMMERCE:
                case GameOrder.ORDER_ANTI_DISASTER:
                    // changedValue is also reused by the population case below, because all switch
                    // sections share one scope.
                    int changedValue = 0;
                    if (command.Order.Id == GameOrder.ORDER_DEVELOP_FARM)
                    {
                        changedValue = CityLogic.DevelopFarm(c, g, command.NeedGold);
                    }
                    if (command.Order.Id == GameOrder.ORDER_DEVELOP_COMMERCE)
                    {
                        changedValue = CityLogic.DevelopCommerce(c, g, command.NeedGold);
                    }
                    if (command.Order.Id == GameOrder.ORDER_ANTI_DISASTER)
                    {
                        changedValue = CityLogic.DevelopAntiDisaster(c, g, command.NeedGold);
                    }
                    command.ResultDescription = string.Format("{0}的{1}提高了{2}点!", c.Name, o.Name, GameUI.FormatSuccess(changedValue));
                    break;
                case GameOrder.ORDER_DEVELOP_POPULATION:
                    changedValue = CityLogic.AddPopulation(c, g, command.NeedGold);
                    command.ResultDescription = string.Format("{0}的人口提高了{1}!", c.Name, GameUI.FormatSuccess(changedValue));
                    break;
                case GameOrder.ORDER_SEARCH:
                    if (command.Result == null)
                    {
                        // First pass: the search runs once and its Resource is stored in Result. A
                        // found general also gets a recruitment prompt in Description, which shows
                        // the fee when it is above zero. Performed is then cleared so the next
                        // Perform call takes the else branch.
                        Resource resource = CityLogic.Search(c, g);
                        command.Result = resource;
                        if (resource == Resource.Empty)
                        {
                            command.ResultDescription = "非常抱歉,什么也没有找到";
                        }
                        else
                        {
                            command.ResultDescription = string.Format("经过四处寻访,我找到了{0}!", GameUI.FormatSuccess(resource));
                        }
                        if (resource is GeneralResource)
                        {
                            GeneralResource general = resource as GeneralResource;
                            command.Description = string.Format("经过明察暗访,我发现了{0},是否要招募?", GameUI.FormatSuccess(command.Result));
                            if (general.RecruitmentFee > 0)
                            {
                                command.Description += string.Format("(需要费用{0}两金)", GameUI.FormatDanger(general.RecruitmentFee));
                            }
                        }
                        command.Performed = false;
                    }
                    else
                    {
                        // Second pass: only a GeneralResource leads to recruitment. The fee is
                        // checked against city gold before RecruitGeneral, and CurrentGeneral
                        // becomes the new general so the result message names them. Other
                        // resources need no further work.
                        if (command.Result is GeneralResource)
                        {
                            GeneralResource gr = command.Result as GeneralResource;
                            if (command.CurrentCity.Gold < gr.RecruitmentFee)
                            {
                                throw new GameException("本城经费不够只能放弃!");
                            }
                            CityLogic.RecruitGeneral(c, gr);
                            command.CurrentGeneral = gr.General;
                            // A general with a Comment shows it as the result message; otherwise a
                            // standard acceptance line is used.
                            if (string.IsNullOrEmpty(gr.General.Comment))
                            {
                                command.ResultDescription = string.Format("{0}愿为主公效犬马之劳!", GameUI.FormatSuccess(command.CurrentGeneral.Name));
                            }
                            else
                            {
                                command.ResultDescription = GameUI.FormatWarning( gr.General.Comment);
                            }

                        }
                        // This pass does not charge commands; the first pass already did.
                        backCommand = false;
                    }
                    break;
                case GameOrder.ORDER_ATTACK:
                    // The attacking corps takes the food and gold chosen for the march, with g as
                    // leader and TargetGenerals as the other generals.
                    BattleCorps attackerCorps = new BattleCorps(BattleSide.Attack, command.NeedFood, command.NeedGold, g, command.TargetGenerals);
                    if (command.TargetCity.KingdomId == 0)//如果是空城直接占领
                    {
                        // No battle is run: a Battle with no defending corps is built, marked as
                        // won by the attacker and stored in Result for the caller to apply the
                        // capture.
                        Battle battle = new Battle(command.CurrentCity, command.TargetCity, attackerCorps, null, BattleSide.None);
                        battle.WinSide = BattleSide.Attack;
                        command.Result = battle;
                        command.ResultDescription = string.Format("{0}率领的军队成功占领了{1}!", GameUI.FormatSuccess(attackerCorps.Leader.General.Name), GameUI.FormatSuccess(command.TargetCity.Name));
                    }
                    else
                    {
                        // A held city starts a real battle through BattleLogic, and Result stays
                        // unset.
                        BattleLogic.StartMyAttackBattle(attackerCorps, command.TargetCity);
                        command.ResultDescription = "我军开始进攻" + GameUI.FormatSuccess(command.TargetCity.Name);
                    }

                    break;
                case GameOrder.ORDER_RECRUIT_ARMY:
                    // Called even when NeedArmy is 0; RecruitArmy returns the gold actually spent,
                    // which the message shows.
                    int costGoldValue = CityLogic.RecruitArmy(c, command.NeedArmy);
                    command.ResultDescription = command.NeedArmy > 0 ? string.Format("花费{0}两金招募{1}士兵,请分配预备兵!", GameUI.FormatSuccess(costGoldValue), GameUI.FormatSuccess(command.NeedArmy)) : "没有招募士兵,仅重新分配预备兵!";
                    break;
                case GameOrder.ORDER_SPY:
                    command.ResultDescription = "开始对全国其他城市派出探子.";
                    break;
                case GameOrder.ORDER_ATTORNEY:
                    // g, chosen through the WithoutLeader filter set in Init, becomes the city's
                    // leader.
                    CityLogic.AssignLeader(c, g, false);
                    command.ResultDescription = string.Format("{0}的太守现在变更为{1}!", c.Name, GameUI.FormatSuccess(g.Name));
                    break;
                case GameOrder.ORDER_MOVE_GENERAL:
                    // The generals moved are the ones the Prepare prompt listed, starting with
                    // TargetGenerals[0].
                    CityLogic.MoveGenerals(c, command.TargetCity, command.TargetGenerals);
                    command.ResultDescription = string.Format("{0}等{1}武将调派完毕!", GameUI.FormatSuccess(command.TargetGenerals[0].Name), GameUI.FormatSuccess(command.TargetGenerals.Length));
                    break;
                case GameOrder.ORDER_DELIVERY:
                    CityResource resources = new CityResource() { Food = command.NeedFood, Gold = command.NeedGold, Treasure = command.NeedTreasure };
                    CityLogic.DeliveryResource(c, command.TargetCity, resources);
                    command.ResultDescription = string.Format("已经把物资成功运送到{0}!", GameUI.FormatSuccess(command.TargetCity.Name));
                    break;
                case GameOrder.ORDER_GIVE_PEOPLE:
                    CityResource cr = new CityResource() { Food = command.NeedFood, Gold = command.NeedGold };
                    // The food and gold chosen in Prepare are given out, and GivePeople returns
                    // the rule gain shown in the message.
                    int ruleGain = CityLogic.GivePeople(c, cr);
                    command.ResultDescription = string.Format("{0}的统治上升{1}!", GameUI.FormatSuccess(c.Name), GameUI.FormatSuccess(ruleGain));
                    break;
                case GameOrder.ORDER_STUDY:
                    int intelligenceGain = GeneralLogic.Study(g);
                    command.ResultDescription = string.Format("通过学习,{0}的智力上升{1}!", GameUI.FormatSuccess(g.Name), GameUI.FormatSuccess(intelligenceGain));
                    break;
                case GameOrder.ORDER_CURE:
                    int hp = GeneralLogic.Cure(g);
                    command.ResultDescription = string.Format("通过治疗,{0}的体力恢复{1}!", GameUI.FormatSuccess(g.Name), GameUI.FormatSuccess(hp));
                    break;
                case GameOrder.ORDER_ASK_FOR_ALLY:
                    // First pass of an alliance: the other kingdom names its price, which is kept
                    // in Result, and Performed is cleared so that the player can confirm. On
                    // refusal, only the message is set (and the order is done).
                    if (command.Result == null)
                    {
                        CityResource needResource;
                        bool result = KingdomLogic.AskAlliance(c.GetKingdom(), command.TargetKingdom, command.CurrentGeneral, out needResource);
                        if (result)
                        {
                            command.Result = needResource;
                            command.Description = string.Format("{0}同意同盟,但需要我们给出{1}以示诚意!", GameUI.FormatSuccess(command.TargetKingdom.Name), GameUI.FormatDanger(needResource));
                            command.Performed = false;
                        }
                        else
                        {
                            command.ResultDescription = "非常遗憾,对方对同盟提议不感兴趣!";
                        }
                    }
                    else
                    {
                        // Second pass: the price stored in Result is checked against the city's
                        // stock before MakeAlliance. Clearing backCommand keeps this pass from
                        // charging commands, since the first pass already did.
                        CityResource resource = command.Result as CityResource;
                        if (!c.HasResource(resource))
                        {
                            throw new GameException("本城资源不够只能放弃!");
                        }
                        KingdomLogic.MakeAlliance(c.GetKingdom(), command.TargetKingdom, command.CurrentGeneral, resource);
                        command.ResultDescription = string.Format("同盟成功,{0}与我军达成了1年的同盟!", GameUI.FormatSuccess(command.TargetKingdom.Name));
                        backCommand = false;
                    }
                    break;
                case GameOrder.ORDER_SOW_DISCORD:
                    // A discordValue above zero counts as success and is shown as the loyalty
                    // drop; zero or less gives the failure message.
                    int discordValue = GeneralLogic.SowDiscord(g, command.TargetGeneral);
                    command.ResultDescription = discordValue > 0 ? string.Format("离间成功,降低{0}的忠诚度{1}!", GameUI.FormatSuccess(command.TargetGeneral.Name), GameUI.FormatSuccess(discordValue)) : "非常遗憾,对方不为所动!";
                    break;
                case GameOrder.ORDER_INSTIGATE_DEFECTION:
                    bool defected = GeneralLogic.InstigateDefection(command.CurrentGeneral, command.TargetGeneral);
                    command.ResultDescription = defected ? string.Format("笼络成功,{0}已经加入我军!", GameUI.FormatSuccess(command.TargetGeneral.Name)) : "非常遗憾,对方不为所动!";
                    break;
                case GameOrder.ORDER_HISTORY:
                    command.ResultDescription = "我的历史事迹已经载入史册!";
                    break;
                case GameOrder.ORDER_REWARD_GOLD:
                case GameOrder.ORDER_REWARD_TREASURE:
                    // Both reward orders pass gold and treasure together, taking the amounts from
                    // NeedGold and NeedTreasure; RewardGeneral returns the loyalty gain, and a
                    // gain of zero or less selects the regret message.
                    CityResource rewardCR = new CityResource() { Gold = command.NeedGold, Treasure = command.NeedTreasure };
                    int loyalGain = CityLogic.RewardGeneral(c, g, rewardCR);
                    command.ResultDescription = loyalGain > 0 ? string.Format("多谢主公赏赐(忠诚度提高了{0})!", GameUI.FormatSuccess(loyalGain)) : "我表示非常遗憾!";
                    break;
                case GameOrder.ORDER_FOOD_GOLD:
                    int golds = CityLogic.SellFood(c, command.NeedFood);
                    command.ResultDescription = string.Format("通过卖出{0}石米换取了{1}两金!", GameUI.FormatDanger(command.NeedFood), GameUI.FormatSuccess(golds));
                    break;
                case GameOrder.ORDER_GOLD_FOOD:
                    int foods = CityLogic.BuyFood(c, command.NeedGold);
                    command.ResultDescription = string.Format("通过支付{0}两金换取了{1}石米!", GameUI.FormatDanger(command.NeedGold), GameUI.FormatSuccess(foods));
                    break;
                case GameOrder.ORDER_SELL_TREASURE:
                    int treasureGold = CityLogic.SellTreasure(c, command.NeedTreasure);
                    command.ResultDescription = string.Format("通过卖出{0}个宝换取了{1}两金!", GameUI.FormatDanger(command.NeedTreasure), GameUI.FormatSuccess(treasureGold));
                    break;
                case GameOrder.ORDER_BUY_EQUIPMENT_BLADE:
                case GameOrder.ORDER_BUY_EQUIPMENT_SWORD:
                case GameOrder.ORDER_BUY_EQUIPMENT_SPEAR:
                case GameOrder.ORDER_BUY_EQUIPMENT_ARMOR:
                    GeneralLogic.PurchaseEquipment(g, command.TargetEquipment);
                    command.ResultDescription = string.Format("我已经装备了{0},多谢主公!", GameUI.FormatSuccess(command.TargetEquipment.Name));
                    break;
                case GameOrder.ORDER_PURGE:
                    // The city itself is handed to CityLogic.Attorney. The message uses
                    // placeholder {1} for the city and {0} for the general set in Init.
                    CityLogic.Attorney(command.CurrentCity);
                    command.ResultDescription = string.Format("{1}在{0}的带领下,军民一心,蓬勃发展!", GameUI.FormatSuccess(command.CurrentGeneral.Name), GameUI.FormatWarning(command.CurrentCity.Name));
                    break;
                // Orders without a case still reach the CommandCount charge below, because
                // backCommand stays true.
                default:
                    command.ResultDescription = "错误的命令结果!";
                    break;
            }
            if (backCommand)
            {
                // Subtracts the order's NeedCommand from the game play total, so an order with
                // NeedCommand 0 costs nothing.
                p.CommandCount -= command.Order.NeedCommand;
            }

        }

    }
}
