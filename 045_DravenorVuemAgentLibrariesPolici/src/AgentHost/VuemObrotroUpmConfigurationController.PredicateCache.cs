using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    public partial class VuemObrotroUpmConfigurationController
    {
        /// <summary>
        /// The predicates the controller caches in the SettingFilter fields. Each one picks a
        /// setting by the same name the pass dispatches on, so a handler reads the switch and value
        /// settings of the pair that triggered it.
        /// </summary>
        private sealed partial class PredicateCache
        {
            /// <summary>Every assigned setting is current.</summary>
            public bool jd(VUEMUPMConfigurationSetting setting) => true;

            /// <summary>The applied list starts from every assigned setting.</summary>
            public bool je(VUEMUPMConfigurationSetting setting) => true;

            /// <summary>The credentialed drives setting of ExecuteCredentialedDrivesPolicyAction.</summary>
            public bool jf(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204060);

            /// <summary>The switch setting of ExecuteConditionalDWordPolicyAction1.</summary>
            public bool jg(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204153);

            /// <summary>The value setting of ExecuteConditionalDWordPolicyAction1.</summary>
            public bool jh(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204121);

            /// <summary>The switch setting of ExecuteListPolicyAction1.</summary>
            public bool ji(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204099);

            /// <summary>The value setting of ExecuteListPolicyAction1.</summary>
            public bool jj(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203942);

            /// <summary>The switch of the group that ExecuteSettingsGroupPolicyAction1 writes.</summary>
            public bool jk(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203907);

            /// <summary>The members of the group that ExecuteSettingsGroupPolicyAction1 writes.</summary>
            public bool jl(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240192937)
                || setting.Name == StringLookup.bg(-240192906)
                || setting.Name == StringLookup.bg(-240193003);

            /// <summary>The switch of the group that ExecuteSettingsGroupPolicyAction2 writes.</summary>
            public bool jm(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203835);

            /// <summary>The members of the group that ExecuteSettingsGroupPolicyAction2 writes.</summary>
            public bool jn(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240192972)
                || setting.Name == StringLookup.bg(-240192824)
                || setting.Name == StringLookup.bg(-240192788)
                || setting.Name == StringLookup.bg(-240192896)
                || setting.Name == StringLookup.bg(-240192860)
                || setting.Name == StringLookup.bg(-240192840)
                || setting.Name == StringLookup.bg(-240192676)
                || setting.Name == StringLookup.bg(-240192656)
                || setting.Name == StringLookup.bg(-240192748)
                || setting.Name == StringLookup.bg(-240192728)
                || setting.Name == StringLookup.bg(-240192564)
                || setting.Name == StringLookup.bg(-240192544)
                || setting.Name == StringLookup.bg(-240192636)
                || setting.Name == StringLookup.bg(-240192616)
                || setting.Name == StringLookup.bg(-240192580)
                || setting.Name == StringLookup.bg(-240193456)
                || setting.Name == StringLookup.bg(-240193420)
                || setting.Name == StringLookup.bg(-240193528)
                || setting.Name == StringLookup.bg(-240193492)
                || setting.Name == StringLookup.bg(-240193344)
                || setting.Name == StringLookup.bg(-240193308)
                || setting.Name == StringLookup.bg(-240193288)
                || setting.Name == StringLookup.bg(-240193380)
                || setting.Name == StringLookup.bg(-240193360)
                || setting.Name == StringLookup.bg(-240193196)
                || setting.Name == StringLookup.bg(-240193176)
                || setting.Name == StringLookup.bg(-240193268)
                || setting.Name == StringLookup.bg(-240193248)
                || setting.Name == StringLookup.bg(-240193084)
                || setting.Name == StringLookup.bg(-240193064);

            /// <summary>The switch setting of ExecuteConditionalStringPolicyAction1.</summary>
            public bool jo(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203889);

            /// <summary>The value setting of ExecuteConditionalStringPolicyAction1.</summary>
            public bool jp(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203873);

            /// <summary>The switch setting of ExecuteConditionalStringPolicyAction2.</summary>
            public bool jq(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203870);

            /// <summary>The value setting of ExecuteConditionalStringPolicyAction2.</summary>
            public bool jr(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203844);

            /// <summary>The switch setting of ExecuteAccountListPolicyAction1.</summary>
            public bool js(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204727);

            /// <summary>The value setting of ExecuteAccountListPolicyAction1.</summary>
            public bool jt(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204704);

            /// <summary>The switch setting of ExecuteAccountListPolicyAction2.</summary>
            public bool ju(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204678);

            /// <summary>The value setting of ExecuteAccountListPolicyAction2.</summary>
            public bool jv(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204784);

            /// <summary>The switch setting of ExecuteConditionalDWordPolicyAction2.</summary>
            public bool jw(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204759);

            /// <summary>The value setting of ExecuteConditionalDWordPolicyAction2.</summary>
            public bool jx(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204597);

            /// <summary>The switch setting of ExecuteEnabledDWordPolicyAction.</summary>
            public bool jy(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204576);

            /// <summary>The value setting of ExecuteEnabledDWordPolicyAction.</summary>
            public bool jz(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204548);

            /// <summary>The switch setting of ExecuteListPolicyAction2.</summary>
            public bool ka(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204652);

            /// <summary>The value setting of ExecuteListPolicyAction2.</summary>
            public bool kb(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204618);

            /// <summary>The switch setting of ExecuteListPolicyAction3.</summary>
            public bool kc(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204469);

            /// <summary>The value setting of ExecuteListPolicyAction3.</summary>
            public bool kd(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204431);

            /// <summary>The switch setting of ExecuteListPolicyAction4.</summary>
            public bool ke(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204518);

            /// <summary>The value setting of ExecuteListPolicyAction4.</summary>
            public bool kf(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204352);

            /// <summary>The switch setting of ExecuteListPolicyAction5.</summary>
            public bool kg(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204311);

            /// <summary>The value setting of ExecuteListPolicyAction5.</summary>
            public bool kh(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240204386);

            /// <summary>The switch setting of ExecuteListPolicyAction6.</summary>
            public bool ki(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203194);

            /// <summary>The value setting of ExecuteListPolicyAction6.</summary>
            public bool kj(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203157);

            /// <summary>The switch setting of ExecuteListPolicyAction7.</summary>
            public bool kk(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203245);

            /// <summary>The value setting of ExecuteListPolicyAction7.</summary>
            public bool kl(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203212);

            /// <summary>The switch setting of ExecuteListPolicyAction8.</summary>
            public bool km(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203064);

            /// <summary>The value setting of ExecuteListPolicyAction8.</summary>
            public bool kn(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203027);

            /// <summary>The switch setting of ExecuteListPolicyAction9.</summary>
            public bool ko(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203131);

            /// <summary>The value setting of ExecuteListPolicyAction9.</summary>
            public bool kp(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203105);

            /// <summary>The switch setting of ExecuteListPolicyAction10.</summary>
            public bool kq(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203092);

            /// <summary>The value setting of ExecuteListPolicyAction10.</summary>
            public bool kr(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202937);

            /// <summary>The switch setting of ExecuteListPolicyAction11.</summary>
            public bool ks(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202923);

            /// <summary>The value setting of ExecuteListPolicyAction11.</summary>
            public bool kt(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202889);

            /// <summary>The switch setting of ExecuteListPolicyAction12.</summary>
            public bool ku(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202996);

            /// <summary>The value setting of ExecuteListPolicyAction12.</summary>
            public bool kv(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202964);

            /// <summary>The switch setting of ExecuteListPolicyAction13.</summary>
            public bool kw(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202801);

            /// <summary>The value setting of ExecuteListPolicyAction13.</summary>
            public bool kx(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202784);

            /// <summary>The switch setting of ExecuteListPolicyAction14.</summary>
            public bool ky(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202876);

            /// <summary>The value setting of ExecuteListPolicyAction14.</summary>
            public bool kz(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202843);

            /// <summary>The switch setting of ExecuteConditionalStringPolicyAction3.</summary>
            public bool la(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202823);

            /// <summary>The value setting of ExecuteConditionalStringPolicyAction3.</summary>
            public bool lb(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203694);

            /// <summary>The switch setting of ExecuteConditionalDWordPolicyAction3.</summary>
            public bool lc(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203666);

            /// <summary>The value setting of ExecuteConditionalDWordPolicyAction3.</summary>
            public bool ld(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203654);

            /// <summary>The switch setting of ExecuteMultiDWordPolicyAction.</summary>
            public bool le(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203767);

            /// <summary>The value setting of ExecuteMultiDWordPolicyAction.</summary>
            public bool lf(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203738);

            /// <summary>The switch setting of ExecuteConditionalStringPolicyAction4.</summary>
            public bool lg(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203722);

            /// <summary>The value setting of ExecuteConditionalStringPolicyAction4.</summary>
            public bool lh(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203581);

            /// <summary>The switch setting of ExecuteEnabledStringPolicyAction.</summary>
            public bool li(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203565);

            /// <summary>The value setting of ExecuteEnabledStringPolicyAction.</summary>
            public bool lj(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203533);

            /// <summary>The switch setting of ExecuteConditionalDWordPolicyAction4.</summary>
            public bool lk(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203626);

            /// <summary>The value setting of ExecuteConditionalDWordPolicyAction4.</summary>
            public bool ll(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203615);

            /// <summary>The switch setting of ExecuteConditionalStringPolicyAction5.</summary>
            public bool lm(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203585);

            /// <summary>The value setting of ExecuteConditionalStringPolicyAction5.</summary>
            public bool ln(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203438);

            /// <summary>The switch setting of ExecuteConditionalDWordPolicyAction5.</summary>
            public bool lo(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203416);

            /// <summary>The value setting of ExecuteConditionalDWordPolicyAction5.</summary>
            public bool lp(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203502);

            /// <summary>The switch setting of ExecuteConditionalDWordPolicyAction6.</summary>
            public bool lq(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203457);

            /// <summary>The value setting of ExecuteConditionalDWordPolicyAction6.</summary>
            public bool lr(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203292);

            /// <summary>The switch setting of ExecuteConditionalStringPolicyAction6.</summary>
            public bool ls(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203380);

            /// <summary>The value setting of ExecuteConditionalStringPolicyAction6.</summary>
            public bool lt(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203357);

            /// <summary>The switch setting of ExecuteConditionalStringPolicyAction7.</summary>
            public bool lu(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240203331);

            /// <summary>The value setting of ExecuteConditionalStringPolicyAction7.</summary>
            public bool lv(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202154);

            /// <summary>The switch setting of ExecuteConditionalStringPolicyAction8.</summary>
            public bool lw(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202133);

            /// <summary>The value setting of ExecuteConditionalStringPolicyAction8.</summary>
            public bool lx(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202237);

            /// <summary>The switch setting of ExecuteAccountListPolicyAction3.</summary>
            public bool ly(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202210);

            /// <summary>The value setting of ExecuteAccountListPolicyAction3.</summary>
            public bool lz(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202187);

            /// <summary>The switch setting of ExecuteAccountListPolicyAction4.</summary>
            public bool ma(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202037);

            /// <summary>The value setting of ExecuteAccountListPolicyAction4.</summary>
            public bool mb(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202013);

            /// <summary>The switch setting of ExecuteListPolicyAction15.</summary>
            public bool mc(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240201990);

            /// <summary>The value setting of ExecuteListPolicyAction15.</summary>
            public bool md(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240202078);

            /// <summary>The switch setting of ExecuteConditionalDWordPolicyAction7.</summary>
            public bool me(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240201919);

            /// <summary>The value setting of ExecuteConditionalDWordPolicyAction7.</summary>
            public bool mf(VUEMUPMConfigurationSetting setting) => setting.Name == StringLookup.bg(-240201883);
        }
    }
}
