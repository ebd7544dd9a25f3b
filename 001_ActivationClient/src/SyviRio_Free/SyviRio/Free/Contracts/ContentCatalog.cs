using System.Collections.Generic;
using App.Analysis;
using App.Resources;

namespace VulnerabilityFeeds {
    public sealed partial class ContentCatalog {
        /// <summary>
        /// Builds the first fixed group of entries in a set order. The second argument repeats
        /// across neighbouring items (3790, then 3793, then 3796), so items that share a value sit
        /// next to each other. Keep new items beside the others with the same value so that the
        /// grouping stays in order.
        /// </summary>
        private static IReadOnlyList<SearchEntry> CreateCoreEntries() {
            // The array is wrapped in a read-only view, so callers get a list they cannot change
            // through this reference. The array is created here and never stored anywhere else, so
            // the view is the only path to it.
            return new ArrayReadOnlyView<SearchEntry>(new SearchEntry[] {
                CreateControl(EncryptedStrings.Lookup(4348), EncryptedStrings.Lookup(3790), EncryptedStrings.Lookup(4280), EncryptedStrings.Lookup(4349), EncryptedStrings.Lookup(4350), EncryptedStrings.Lookup(4283), null, null),
                CreateControl(EncryptedStrings.Lookup(4351), EncryptedStrings.Lookup(3790), EncryptedStrings.Lookup(4352), EncryptedStrings.Lookup(4353), EncryptedStrings.Lookup(4354), EncryptedStrings.Lookup(4355), null, null),
                CreateControl(EncryptedStrings.Lookup(4356), EncryptedStrings.Lookup(3790), EncryptedStrings.Lookup(4357), EncryptedStrings.Lookup(4358), EncryptedStrings.Lookup(4359), EncryptedStrings.Lookup(4360), null, null),
                CreateControl(EncryptedStrings.Lookup(4361), EncryptedStrings.Lookup(3790), EncryptedStrings.Lookup(4362), EncryptedStrings.Lookup(4363), EncryptedStrings.Lookup(4364), EncryptedStrings.Lookup(4365), null, null),
                CreateControl(EncryptedStrings.Lookup(4366), EncryptedStrings.Lookup(3790), EncryptedStrings.Lookup(4367), EncryptedStrings.Lookup(4368), EncryptedStrings.Lookup(4369), EncryptedStrings.Lookup(4370), null, null),
                CreateControl(EncryptedStrings.Lookup(4371), EncryptedStrings.Lookup(3793), EncryptedStrings.Lookup(4372), EncryptedStrings.Lookup(4373), EncryptedStrings.Lookup(4374), EncryptedStrings.Lookup(4375), null, null),
                CreateControl(EncryptedStrings.Lookup(4376), EncryptedStrings.Lookup(3793), EncryptedStrings.Lookup(4377), EncryptedStrings.Lookup(4378), EncryptedStrings.Lookup(4379), EncryptedStrings.Lookup(4380), null, null),
                CreateControl(EncryptedStrings.Lookup(4381), EncryptedStrings.Lookup(3793), EncryptedStrings.Lookup(4382), EncryptedStrings.Lookup(4383), EncryptedStrings.Lookup(4384), EncryptedStrings.Lookup(4385), null, null),
                CreateControl(EncryptedStrings.Lookup(4386), EncryptedStrings.Lookup(3796), EncryptedStrings.Lookup(4387), EncryptedStrings.Lookup(4388), EncryptedStrings.Lookup(4389), EncryptedStrings.Lookup(4390), null, null),
                CreateControl(EncryptedStrings.Lookup(4391), EncryptedStrings.Lookup(3796), EncryptedStrings.Lookup(4392), EncryptedStrings.Lookup(4393), EncryptedStrings.Lookup(4394), EncryptedStrings.Lookup(4395), null, null),
                CreateControl(EncryptedStrings.Lookup(4396), EncryptedStrings.Lookup(3796), EncryptedStrings.Lookup(4339), EncryptedStrings.Lookup(4397), EncryptedStrings.Lookup(4398), EncryptedStrings.Lookup(4399), null, null),
                CreateControl(EncryptedStrings.Lookup(4400), EncryptedStrings.Lookup(3796), EncryptedStrings.Lookup(4401), EncryptedStrings.Lookup(4402), EncryptedStrings.Lookup(4403), EncryptedStrings.Lookup(4404), null, null)
            });
        }

        /// <summary>
        /// Builds the second fixed group in the same layout as CreateCoreEntries. Items that share
        /// a second argument (3799, 3802, 3805, 3808) are kept next to each other. The same key can
        /// be reused across groups: the third argument of the sixth item repeats one from the core
        /// group (4392).
        /// </summary>
        private static IReadOnlyList<SearchEntry> CreateSecondaryEntries() {
            return new ArrayReadOnlyView<SearchEntry>(new SearchEntry[] {
                CreateControl(EncryptedStrings.Lookup(4405), EncryptedStrings.Lookup(3799), EncryptedStrings.Lookup(4406), EncryptedStrings.Lookup(4407), EncryptedStrings.Lookup(4408), EncryptedStrings.Lookup(4409), null, null),
                CreateControl(EncryptedStrings.Lookup(4410), EncryptedStrings.Lookup(3799), EncryptedStrings.Lookup(4411), EncryptedStrings.Lookup(4412), EncryptedStrings.Lookup(4413), EncryptedStrings.Lookup(4414), null, null),
                CreateControl(EncryptedStrings.Lookup(4415), EncryptedStrings.Lookup(3799), EncryptedStrings.Lookup(4416), EncryptedStrings.Lookup(4417), EncryptedStrings.Lookup(4418), EncryptedStrings.Lookup(4419), null, null),
                CreateControl(EncryptedStrings.Lookup(4420), EncryptedStrings.Lookup(3802), EncryptedStrings.Lookup(4421), EncryptedStrings.Lookup(4422), EncryptedStrings.Lookup(4423), EncryptedStrings.Lookup(4424), null, null),
                CreateControl(EncryptedStrings.Lookup(4425), EncryptedStrings.Lookup(3802), EncryptedStrings.Lookup(4426), EncryptedStrings.Lookup(4427), EncryptedStrings.Lookup(4428), EncryptedStrings.Lookup(4429), null, null),
                CreateControl(EncryptedStrings.Lookup(4430), EncryptedStrings.Lookup(3805), EncryptedStrings.Lookup(4392), EncryptedStrings.Lookup(4431), EncryptedStrings.Lookup(4432), EncryptedStrings.Lookup(4433), null, null),
                CreateControl(EncryptedStrings.Lookup(4434), EncryptedStrings.Lookup(3805), EncryptedStrings.Lookup(4435), EncryptedStrings.Lookup(4436), EncryptedStrings.Lookup(4437), EncryptedStrings.Lookup(4438), null, null),
                CreateControl(EncryptedStrings.Lookup(4439), EncryptedStrings.Lookup(3808), EncryptedStrings.Lookup(4440), EncryptedStrings.Lookup(4441), EncryptedStrings.Lookup(4442), EncryptedStrings.Lookup(4443), null, null),
                CreateControl(EncryptedStrings.Lookup(4444), EncryptedStrings.Lookup(3808), EncryptedStrings.Lookup(4445), EncryptedStrings.Lookup(4446), EncryptedStrings.Lookup(4447), EncryptedStrings.Lookup(4448), null, null)
            });
        }

        /// <summary>
        /// Joins release entries with the guide entries into one list. Release entries always come
        /// first, in the order ReleaseCatalog returns them, followed by the guide entries in
        /// declaration order. With zero releases the result holds only the 78 guide entries.
        /// </summary>
        private static IReadOnlyList<SearchEntry> CreateAllEntries() {
            // Counted before allocation. The result length depends on this count, so the release
            // list must not change size between this call and the copy loop.
            IReadOnlyList<SearchEntry> releases = ReleaseCatalog.BuildEntries();
            // A single running index is shared by both copy loops. It is not reset between them,
            // so the guide entries land directly after the last release entry. For example, with 5
            // releases the guide entries fill slots 5 through 82 of an array of length 83.
            int index = 0;
            // The extra 78 slots must equal the number of items in guideEntries below. Adding or
            // removing a guide item without changing this constant either throws
            // IndexOutOfRangeException in the second copy loop or leaves null slots at the end of
            // the returned list.
            var result = new SearchEntry[releases.Count + 78];
            // Copies the entries one by one with foreach, because the source is only an
            // IReadOnlyList and has no CopyTo method.
            foreach (var entry in releases) {
                result[index] = entry;
                index++;
            }

            // There are exactly 78 items here, matching the constant in the allocation above. The
            // first 25 pass a shared second argument as a group key (4013, 4016, 4019, 4022,
            // 4025), and same-key items are kept together. The CreateDefaultControl items take no
            // group key. Their last two arguments are optional and may be null on their own: some
            // items pass both, some only the fifth, some only the sixth, and some neither. A few
            // items pass a literal string in place of a lookup, and each literal sits in the same
            // argument position that a lookup takes in its neighbours.
            SearchEntry[] guideEntries = {
                CreateControl(EncryptedStrings.Lookup(4449), EncryptedStrings.Lookup(4013), EncryptedStrings.Lookup(4450), EncryptedStrings.Lookup(4451), EncryptedStrings.Lookup(4452), EncryptedStrings.Lookup(4453), null, null),
                CreateControl(EncryptedStrings.Lookup(4454), EncryptedStrings.Lookup(4013), EncryptedStrings.Lookup(4455), EncryptedStrings.Lookup(4456), EncryptedStrings.Lookup(4457), EncryptedStrings.Lookup(4458), null, null),
                CreateControl(EncryptedStrings.Lookup(4459), EncryptedStrings.Lookup(4016), EncryptedStrings.Lookup(4460), EncryptedStrings.Lookup(4461), EncryptedStrings.Lookup(4462), EncryptedStrings.Lookup(4463), null, null),
                CreateControl(EncryptedStrings.Lookup(4464), EncryptedStrings.Lookup(4016), EncryptedStrings.Lookup(4465), EncryptedStrings.Lookup(4466), EncryptedStrings.Lookup(4467), EncryptedStrings.Lookup(4468), null, null),
                CreateControl(EncryptedStrings.Lookup(4469), EncryptedStrings.Lookup(4016), EncryptedStrings.Lookup(4470), EncryptedStrings.Lookup(4471), EncryptedStrings.Lookup(4472), EncryptedStrings.Lookup(4473), null, null),
                CreateControl(EncryptedStrings.Lookup(4474), EncryptedStrings.Lookup(4016), EncryptedStrings.Lookup(4475), EncryptedStrings.Lookup(4476), EncryptedStrings.Lookup(4477), EncryptedStrings.Lookup(4478), null, null),
                CreateControl(EncryptedStrings.Lookup(4479), EncryptedStrings.Lookup(4016), EncryptedStrings.Lookup(4480), EncryptedStrings.Lookup(4481), EncryptedStrings.Lookup(4482), EncryptedStrings.Lookup(4483), null, null),
                CreateControl(EncryptedStrings.Lookup(4484), EncryptedStrings.Lookup(4016), EncryptedStrings.Lookup(4485), EncryptedStrings.Lookup(4486), EncryptedStrings.Lookup(4487), EncryptedStrings.Lookup(4488), null, null),
                CreateControl(EncryptedStrings.Lookup(4489), EncryptedStrings.Lookup(4016), EncryptedStrings.Lookup(4490), EncryptedStrings.Lookup(4491), EncryptedStrings.Lookup(4492), EncryptedStrings.Lookup(4493), null, null),
                CreateControl(EncryptedStrings.Lookup(4494), EncryptedStrings.Lookup(4019), EncryptedStrings.Lookup(4495), EncryptedStrings.Lookup(4496), EncryptedStrings.Lookup(4497), EncryptedStrings.Lookup(4498), null, null),
                CreateControl(EncryptedStrings.Lookup(4499), EncryptedStrings.Lookup(4019), EncryptedStrings.Lookup(4500), EncryptedStrings.Lookup(4501), EncryptedStrings.Lookup(4502), EncryptedStrings.Lookup(4503), null, null),
                CreateControl(EncryptedStrings.Lookup(4504), EncryptedStrings.Lookup(4019), EncryptedStrings.Lookup(4505), EncryptedStrings.Lookup(4506), EncryptedStrings.Lookup(4507), EncryptedStrings.Lookup(4508), null, null),
                CreateControl(EncryptedStrings.Lookup(4509), EncryptedStrings.Lookup(4019), EncryptedStrings.Lookup(4510), EncryptedStrings.Lookup(4511), EncryptedStrings.Lookup(4512), EncryptedStrings.Lookup(4513), null, null),
                CreateControl(EncryptedStrings.Lookup(4514), EncryptedStrings.Lookup(4022), EncryptedStrings.Lookup(4515), EncryptedStrings.Lookup(4516), EncryptedStrings.Lookup(4517), EncryptedStrings.Lookup(4518), null, null),
                CreateControl(EncryptedStrings.Lookup(4519), EncryptedStrings.Lookup(4022), EncryptedStrings.Lookup(4520), EncryptedStrings.Lookup(4521), EncryptedStrings.Lookup(4522), EncryptedStrings.Lookup(4523), null, null),
                CreateControl(EncryptedStrings.Lookup(4524), EncryptedStrings.Lookup(4022), EncryptedStrings.Lookup(4525), EncryptedStrings.Lookup(4526), EncryptedStrings.Lookup(4527), EncryptedStrings.Lookup(4528), null, null),
                CreateControl(EncryptedStrings.Lookup(4529), EncryptedStrings.Lookup(4022), EncryptedStrings.Lookup(4530), EncryptedStrings.Lookup(4531), EncryptedStrings.Lookup(4532), EncryptedStrings.Lookup(4533), null, null),
                CreateControl(EncryptedStrings.Lookup(4534), EncryptedStrings.Lookup(4022), EncryptedStrings.Lookup(4535), EncryptedStrings.Lookup(4536), EncryptedStrings.Lookup(4537), EncryptedStrings.Lookup(4538), null, null),
                CreateControl(EncryptedStrings.Lookup(4539), EncryptedStrings.Lookup(4022), EncryptedStrings.Lookup(4540), "Hashes live under Databases\\Hashes, signatures and YARA rules under Databases\\Signatures, and logs under Logs. Plain hash, HEX signature, YARA, and PE database files must match the signed Databases\\database_manifest.json manifest before they are used as confirmed detection content. Encrypted private intelligence packages are authenticated by their package format before being decrypted in memory for Enterprise workflows.", EncryptedStrings.Lookup(4541), EncryptedStrings.Lookup(4542), null, null),
                CreateControl(EncryptedStrings.Lookup(4543), EncryptedStrings.Lookup(4022), EncryptedStrings.Lookup(4544), EncryptedStrings.Lookup(4545), EncryptedStrings.Lookup(4546), EncryptedStrings.Lookup(4547), null, null),
                CreateControl(EncryptedStrings.Lookup(4548), EncryptedStrings.Lookup(4022), EncryptedStrings.Lookup(4549), EncryptedStrings.Lookup(4550), EncryptedStrings.Lookup(4551), EncryptedStrings.Lookup(4552), null, null),
                CreateControl(EncryptedStrings.Lookup(4553), EncryptedStrings.Lookup(4025), EncryptedStrings.Lookup(4554), EncryptedStrings.Lookup(4555), EncryptedStrings.Lookup(4556), EncryptedStrings.Lookup(4557), null, null),
                CreateControl(EncryptedStrings.Lookup(4558), EncryptedStrings.Lookup(4025), EncryptedStrings.Lookup(4559), EncryptedStrings.Lookup(4560), EncryptedStrings.Lookup(4561), EncryptedStrings.Lookup(4562), null, null),
                CreateControl(EncryptedStrings.Lookup(4563), EncryptedStrings.Lookup(4025), EncryptedStrings.Lookup(4564), EncryptedStrings.Lookup(4565), EncryptedStrings.Lookup(4566), EncryptedStrings.Lookup(4567), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4568), EncryptedStrings.Lookup(4569), EncryptedStrings.Lookup(4570), EncryptedStrings.Lookup(4571), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4572), EncryptedStrings.Lookup(4573), EncryptedStrings.Lookup(4574), EncryptedStrings.Lookup(4575), EncryptedStrings.Lookup(4576), EncryptedStrings.Lookup(4577)),
                CreateDefaultControl(EncryptedStrings.Lookup(4578), EncryptedStrings.Lookup(4579), EncryptedStrings.Lookup(4580), EncryptedStrings.Lookup(4581), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4582), EncryptedStrings.Lookup(4583), EncryptedStrings.Lookup(4584), EncryptedStrings.Lookup(4585), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4586), EncryptedStrings.Lookup(4587), EncryptedStrings.Lookup(4588), EncryptedStrings.Lookup(4589), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4590), EncryptedStrings.Lookup(4591), EncryptedStrings.Lookup(4592), EncryptedStrings.Lookup(4593), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4594), EncryptedStrings.Lookup(4595), EncryptedStrings.Lookup(4596), EncryptedStrings.Lookup(4597), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4598), EncryptedStrings.Lookup(4599), EncryptedStrings.Lookup(4600), EncryptedStrings.Lookup(4601), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4602), EncryptedStrings.Lookup(4603), EncryptedStrings.Lookup(4604), EncryptedStrings.Lookup(4605), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4606), EncryptedStrings.Lookup(4607), EncryptedStrings.Lookup(4608), EncryptedStrings.Lookup(4609), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4610), EncryptedStrings.Lookup(4611), EncryptedStrings.Lookup(4612), EncryptedStrings.Lookup(4613), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4614), EncryptedStrings.Lookup(4615), EncryptedStrings.Lookup(4616), EncryptedStrings.Lookup(4617), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4618), EncryptedStrings.Lookup(4619), EncryptedStrings.Lookup(4620), EncryptedStrings.Lookup(4621), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4622), EncryptedStrings.Lookup(4623), EncryptedStrings.Lookup(4624), EncryptedStrings.Lookup(4625), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4626), EncryptedStrings.Lookup(4627), EncryptedStrings.Lookup(4628), EncryptedStrings.Lookup(4629), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4630), EncryptedStrings.Lookup(4631), EncryptedStrings.Lookup(4632), EncryptedStrings.Lookup(4633), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4634), EncryptedStrings.Lookup(4635), EncryptedStrings.Lookup(4636), EncryptedStrings.Lookup(4637), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4638), EncryptedStrings.Lookup(4639), EncryptedStrings.Lookup(4640), EncryptedStrings.Lookup(4641), EncryptedStrings.Lookup(4642), null),
                CreateDefaultControl(EncryptedStrings.Lookup(4643), EncryptedStrings.Lookup(4644), EncryptedStrings.Lookup(4645), EncryptedStrings.Lookup(4646), EncryptedStrings.Lookup(4647), EncryptedStrings.Lookup(4648)),
                CreateDefaultControl(EncryptedStrings.Lookup(4649), EncryptedStrings.Lookup(4650), EncryptedStrings.Lookup(4651), EncryptedStrings.Lookup(4652), null, EncryptedStrings.Lookup(4653)),
                CreateDefaultControl(EncryptedStrings.Lookup(4654), EncryptedStrings.Lookup(4655), EncryptedStrings.Lookup(4656), EncryptedStrings.Lookup(4657), EncryptedStrings.Lookup(4658), EncryptedStrings.Lookup(4659)),
                CreateDefaultControl(EncryptedStrings.Lookup(4660), EncryptedStrings.Lookup(4661), EncryptedStrings.Lookup(4662), EncryptedStrings.Lookup(4663), null, EncryptedStrings.Lookup(4664)),
                CreateDefaultControl(EncryptedStrings.Lookup(4665), EncryptedStrings.Lookup(4666), EncryptedStrings.Lookup(4667), EncryptedStrings.Lookup(4668), null, EncryptedStrings.Lookup(4669)),
                CreateDefaultControl(EncryptedStrings.Lookup(4670), EncryptedStrings.Lookup(4671), "Prefer the exact verified file named in the alert, not a folder. Expected examples are C:\\Program Files\\SyviRio\\SyviRio.exe, C:\\Program Files\\SyviRio\\GuardService\\SyviRio.GuardService.exe, and—only when Deep Trace requires them—the matching worker under GuardService\\Workers\\x86 or GuardService\\Workers\\x64. Allow only the component that was verified and blocked. Recheck its identity after every installer upgrade because the file hash changes. If exact-file allowlisting is unavailable, an administrator must document and approve any broader temporary rule; the entire installation folder is not the default recommendation.", EncryptedStrings.Lookup(4672), EncryptedStrings.Lookup(4673), EncryptedStrings.Lookup(4674)),
                CreateDefaultControl(EncryptedStrings.Lookup(4675), EncryptedStrings.Lookup(4676), EncryptedStrings.Lookup(4677), EncryptedStrings.Lookup(4678), null, EncryptedStrings.Lookup(4679)),
                CreateDefaultControl(EncryptedStrings.Lookup(4680), EncryptedStrings.Lookup(4681), "Never exclude C:\\, an entire drive, C:\\Windows, C:\\ProgramData, C:\\Users, a whole user profile, Downloads, Desktop, %TEMP%, %APPDATA%, or the complete C:\\ProgramData\\SyviRio\\SecurityState tree. Do not use wildcard or extension-wide exclusions for .exe, .dll, .bin, .dat, or .memimg. These locations and types are common malware staging areas, so a broad rule would hide unrelated threats.", EncryptedStrings.Lookup(4682), null, EncryptedStrings.Lookup(4683)),
                CreateDefaultControl(EncryptedStrings.Lookup(4684), EncryptedStrings.Lookup(4685), EncryptedStrings.Lookup(4686), EncryptedStrings.Lookup(4687), EncryptedStrings.Lookup(4688), EncryptedStrings.Lookup(4689)),
                CreateDefaultControl(EncryptedStrings.Lookup(4690), EncryptedStrings.Lookup(4691), EncryptedStrings.Lookup(4692), EncryptedStrings.Lookup(4693), null, EncryptedStrings.Lookup(4694)),
                CreateDefaultControl(EncryptedStrings.Lookup(4695), EncryptedStrings.Lookup(4696), EncryptedStrings.Lookup(4697), EncryptedStrings.Lookup(4698), null, EncryptedStrings.Lookup(4699)),
                CreateDefaultControl(EncryptedStrings.Lookup(4700), EncryptedStrings.Lookup(4701), "Inside the disposable guest only, create a dedicated path such as C:\\MalwareLab\\Samples for authorized test inputs and exclude only that folder for the test window. If the AV removes recovered bytes before analysis, the only product evidence leaves that may need the same guest-only treatment are C:\\ProgramData\\SyviRio\\SecurityState\\Guard\\PayloadEvidence and C:\\ProgramData\\SyviRio\\SecurityState\\Guard\\ApiTraceEvidence. Do not exclude their parent Guard or SecurityState folders. Record who added the rule, why, when it expires, and remove it before the guest is connected anywhere or reused.", EncryptedStrings.Lookup(4702), EncryptedStrings.Lookup(4703), EncryptedStrings.Lookup(4704)),
                CreateDefaultControl(EncryptedStrings.Lookup(4705), EncryptedStrings.Lookup(4706), EncryptedStrings.Lookup(4707), EncryptedStrings.Lookup(4708), null, EncryptedStrings.Lookup(4709)),
                CreateDefaultControl(EncryptedStrings.Lookup(4710), EncryptedStrings.Lookup(4711), EncryptedStrings.Lookup(4712), EncryptedStrings.Lookup(4713), null, EncryptedStrings.Lookup(4714)),
                CreateDefaultControl(EncryptedStrings.Lookup(4715), EncryptedStrings.Lookup(4716), EncryptedStrings.Lookup(4717), EncryptedStrings.Lookup(4718), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4719), EncryptedStrings.Lookup(4720), EncryptedStrings.Lookup(4721), EncryptedStrings.Lookup(4722), null, EncryptedStrings.Lookup(4723)),
                CreateDefaultControl(EncryptedStrings.Lookup(4724), EncryptedStrings.Lookup(4725), EncryptedStrings.Lookup(4726), EncryptedStrings.Lookup(4727), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4728), EncryptedStrings.Lookup(4729), EncryptedStrings.Lookup(4730), EncryptedStrings.Lookup(4731), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4732), EncryptedStrings.Lookup(4733), EncryptedStrings.Lookup(4734), EncryptedStrings.Lookup(4735), EncryptedStrings.Lookup(4736), null),
                CreateDefaultControl(EncryptedStrings.Lookup(4737), EncryptedStrings.Lookup(4738), EncryptedStrings.Lookup(4739), EncryptedStrings.Lookup(4740), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4741), EncryptedStrings.Lookup(4742), EncryptedStrings.Lookup(4743), EncryptedStrings.Lookup(4744), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4745), EncryptedStrings.Lookup(4746), EncryptedStrings.Lookup(4747), EncryptedStrings.Lookup(4748), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4749), EncryptedStrings.Lookup(4750), EncryptedStrings.Lookup(4751), EncryptedStrings.Lookup(4752), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4753), EncryptedStrings.Lookup(4754), EncryptedStrings.Lookup(4755), EncryptedStrings.Lookup(4756), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4757), EncryptedStrings.Lookup(4758), EncryptedStrings.Lookup(4759), EncryptedStrings.Lookup(4760), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4761), "Should every NT AUTHORITY\\SYSTEM or System32 process be ignored?", EncryptedStrings.Lookup(4762), EncryptedStrings.Lookup(4763), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4764), EncryptedStrings.Lookup(4765), EncryptedStrings.Lookup(4766), EncryptedStrings.Lookup(4767), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4768), EncryptedStrings.Lookup(4769), "Payload dumps are stored under C:\\ProgramData\\SyviRio\\SecurityState\\Guard\\PayloadEvidence. API trace sessions are stored under C:\\ProgramData\\SyviRio\\SecurityState\\Guard\\ApiTraceEvidence with per-session access control. Use Open Evidence Folder or Export Verified ZIP instead of browsing protected parent folders. For API Trace, open index.html first; it summarizes collection state, exact/correlated evidence, memory artifacts, gaps, behavior chains, and next steps. JSON/JSONL remains the checksum-covered forensic source when deeper validation is required.", EncryptedStrings.Lookup(4770), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4771), EncryptedStrings.Lookup(4772), "Confirm that SyviRio was installed with the official installer in the expected program folder and that it is running with the required administrative approval. Use Repair Service to replace and re-register the service, then run the service test and read the reported status. If it still fails, restart Windows and repair or reinstall the current version with the official installer. Preserve Logs\\StartupError.log and the Guard or service diagnostic logs, record the Windows service error, and contact SyviRio support if the service still cannot start.", EncryptedStrings.Lookup(4773), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4774), EncryptedStrings.Lookup(4775), EncryptedStrings.Lookup(4776), EncryptedStrings.Lookup(4777), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4778), EncryptedStrings.Lookup(4779), EncryptedStrings.Lookup(4780), EncryptedStrings.Lookup(4781), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4782), EncryptedStrings.Lookup(4783), EncryptedStrings.Lookup(4784), EncryptedStrings.Lookup(4785), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4786), EncryptedStrings.Lookup(4787), EncryptedStrings.Lookup(4788), EncryptedStrings.Lookup(4789), null, EncryptedStrings.Lookup(4790)),
                CreateDefaultControl(EncryptedStrings.Lookup(4791), EncryptedStrings.Lookup(4792), EncryptedStrings.Lookup(4793), EncryptedStrings.Lookup(4794), null, null),
                CreateDefaultControl(EncryptedStrings.Lookup(4795), EncryptedStrings.Lookup(4796), EncryptedStrings.Lookup(4797), EncryptedStrings.Lookup(4798), null, EncryptedStrings.Lookup(4799)),
                CreateDefaultControl(EncryptedStrings.Lookup(4800), EncryptedStrings.Lookup(4801), EncryptedStrings.Lookup(4802), EncryptedStrings.Lookup(4803), null, EncryptedStrings.Lookup(4804))
            };

            // Continues from the index left by the release loop. Once this loop ends, index equals
            // result.Length only when the 78 constant matches the guide count.
            foreach (var entry in guideEntries) {
                result[index] = entry;
                index++;
            }

            // The whole combined array is exposed read-only with no trimming, so any slot left
            // unfilled would appear to callers as a null entry.
            return new ArrayReadOnlyView<SearchEntry>(result);
        }
    }

}
